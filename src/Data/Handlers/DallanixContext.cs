/*
 * EF Core context over PostgreSQL through Npgsql, with each instance bound to the connection
 * string it is given. The model declares the one-to-one preference links that share keys with
 * their owners and the package link of a subscription, registers the remaining entities, and then
 * names each table after its class.
 */
using System;
using Dallanix.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// The PostgreSQL store of the Dallanix.Data entities; a table is named after its entity.
    /// </summary>
    public class DallanixContext : DbContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// The entities' dates are local times, so they are stored as timestamps without a time zone.
        /// </summary>
        static DallanixContext()
        {
            // Set in the static constructor so that the switch is in place before any instance
            // opens a connection.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public DallanixContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // WithOne() has no inverse navigation; making the dependent's Id the foreign key makes
            // it both the key and the link.
            modelBuilder.Entity<Company>().HasOne(c => c.CompanyPreferences).WithOne().HasForeignKey<CompanyPreferences>(p => p.Id);
            modelBuilder.Entity<Company>().HasOne(c => c.PayrollPreferences).WithOne().HasForeignKey<PayrollPreferences>(p => p.Id);
            modelBuilder.Entity<User>().HasOne(u => u.UserPreferences).WithOne().HasForeignKey<UserPreferences>(p => p.Id);
            modelBuilder.Entity<CompanySubscription>().HasOne(s => s.PackageList).WithMany().HasForeignKey(s => s.PackageId);
            modelBuilder.Entity<CompanyUser>();
            modelBuilder.Entity<Role>();
            modelBuilder.Entity<CompanyUserPermission>();
            modelBuilder.Entity<CompanyMigrations>();
            // This runs after all registrations, so each entity, including those reached only by
            // navigation, reads the table named after its class, such as Company.
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                entity.SetTableName(entity.ClrType.Name);
            }
        }
    }
}
