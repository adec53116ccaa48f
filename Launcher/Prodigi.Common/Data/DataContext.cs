using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Zaltaria.Prodigi.Common.Models.Persistances;

namespace Zaltaria.Prodigi.ProdigiCommon.Data
{
    /// <summary>The program's SQLite database in its data folder.</summary>
    public class DataContext : DbContext
    {
        // The system's SQLite library: the image libraries load it into the process anyway, and a
        // second SQLite library beside it would have its calls bound to the first one.
        static DataContext() => SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());

        /// <summary>The database file; every context opens this file.</summary>
        public static string DatabasePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prodigi", "prodigi.db");

        public DbSet<Setting> Settings { get; set; }
        public DbSet<CrashLog> CrashLogs { get; set; }
        public DbSet<InstalledDLL> InstalledDLLs { get; set; }
        public DbSet<InstalledTtsVoice> InstalledTtsVoices { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            optionsBuilder.UseSqlite($"Data Source={DatabasePath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Setting>().HasKey(s => s.Key);
        }
    }
}
