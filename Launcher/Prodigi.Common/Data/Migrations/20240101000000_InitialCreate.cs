/*
 * Creates the four tables of DataContext's model. Settings is keyed by its text Key, and
 * CrashLogs, InstalledDLLs and InstalledTtsVoices are keyed by an autoincrement integer Id. EF
 * Core runs Up when the database moves to this migration and Down when it is rolled back. Column
 * names follow the entity properties, so renaming a property needs a matching schema change.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Zaltaria.Prodigi.ProdigiCommon.Data.Migrations
{
    [DbContext(typeof(DataContext))]
    [Migration("20240101000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Settings has no Id: Key is the primary key, matching HasKey(s => s.Key) in
            // DataContext, so each key is stored once and a second insert of the same key fails.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Settings", x => x.Key));

            migrationBuilder.CreateTable(
                name: "CrashLogs",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    ApplicationName = table.Column<string>(nullable: true),
                    Message = table.Column<string>(nullable: true),
                    TimeGenerated = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_CrashLogs", x => x.Id));

            migrationBuilder.CreateTable(
                name: "InstalledDLLs",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Variant = table.Column<string>(nullable: true),
                    VersionString = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_InstalledDLLs", x => x.Id));

            migrationBuilder.CreateTable(
                name: "InstalledTtsVoices",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Variant = table.Column<string>(nullable: true),
                    VersionString = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_InstalledTtsVoices", x => x.Id));
        }

        /// <summary>
        /// None of the tables has a foreign key, so they can be dropped in any order.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "Settings");
            migrationBuilder.DropTable(name: "CrashLogs");
            migrationBuilder.DropTable(name: "InstalledDLLs");
            migrationBuilder.DropTable(name: "InstalledTtsVoices");
        }
    }
}
