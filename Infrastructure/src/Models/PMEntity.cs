/*
 * The program's local database: every stored table of the monitor, reached through MySQL's
 * Entity Framework 6 provider with the PMEntity connection string of the running program.
 */
using System.Data.Entity;
using Model;

namespace Infrastructure.Models
{
    [DbConfigurationType(typeof(MySql.Data.Entity.MySqlEFConfiguration))]
    public class PMEntity : DbContext
    {
        static PMEntity()
        {
            Database.SetInitializer(new CreateWhenMissing());
        }

        public PMEntity() : base("name=PMEntity")
        {
        }

        public DbSet<AppParam> Params { get; set; }
        public DbSet<Devices> Devices { get; set; }
        public DbSet<Ep2000Model> Ep2000Models { get; set; }
        public DbSet<Ep3000Model> Ep3000Models { get; set; }
        public DbSet<Rs485ModelForParal> Rs485Models { get; set; }
        public DbSet<Pv2000ProM> Pv2000ProMs { get; set; }
        public DbSet<Ph1000Model> Ph1000Ms { get; set; }

        /// <summary>
        /// Creates the database and its tables on first use. The default initializer would also
        /// compare the model with __MigrationHistory, whose national-character columns come back
        /// as utf8mb3 from current servers, a character set MySql.Data 6.9 cannot read.
        /// </summary>
        private class CreateWhenMissing : IDatabaseInitializer<PMEntity>
        {
            public void InitializeDatabase(PMEntity context)
            {
                context.Database.CreateIfNotExists();
            }
        }
    }
}
