/*
 * Records DataContext's model as the migrations so far leave it. When a new migration is added, EF
 * Core compares the current model with this snapshot and writes only the difference. It must
 * describe the same tables as InitialCreate; if one is edited without the other, the next
 * migration can add or drop columns unexpectedly.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Zaltaria.Prodigi.ProdigiCommon.Data.Migrations
{
    [DbContext(typeof(DataContext))]
    partial class DataContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Records which tools wrote the snapshot; it does not change the schema.
            modelBuilder.HasAnnotation("ProductVersion", "3.1.32");

            // Entities are named by their full type names, so these strings must follow the model
            // classes' namespace.
            modelBuilder.Entity("Zaltaria.Prodigi.Common.Models.Persistances.Setting", b =>
            {
                b.Property<string>("Key").HasColumnType("TEXT");
                b.Property<string>("Value").HasColumnType("TEXT");
                b.HasKey("Key");
                b.ToTable("Settings");
            });

            modelBuilder.Entity("Zaltaria.Prodigi.Common.Models.Persistances.CrashLog", b =>
            {
                // ValueGeneratedOnAdd is the model's side of the Autoincrement annotation in
                // InitialCreate: the database, not the program, assigns Id.
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("ApplicationName").HasColumnType("TEXT");
                b.Property<string>("Message").HasColumnType("TEXT");
                // SQLite has no date type, so the DateTime is stored as TEXT, which the SQLite
                // provider formats on write and parses on read.
                b.Property<DateTime>("TimeGenerated").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("CrashLogs");
            });

            modelBuilder.Entity("Zaltaria.Prodigi.Common.Models.Persistances.InstalledDLL", b =>
            {
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("Variant").HasColumnType("TEXT");
                b.Property<string>("VersionString").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("InstalledDLLs");
            });

            modelBuilder.Entity("Zaltaria.Prodigi.Common.Models.Persistances.InstalledTtsVoice", b =>
            {
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("Variant").HasColumnType("TEXT");
                b.Property<string>("VersionString").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("InstalledTtsVoices");
            });
        }
    }
}
