/*
 * Entity Framework context whose model comes from the named configuration connection, not from
 * Code First.
 */
namespace Model
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class zzzModelContainer : DbContext
    {
        public zzzModelContainer()
            : base("name=zzzModelContainer")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Reached only if Code First tries to build the model, so that path fails here.
            throw new UnintentionalCodeFirstException();
        }
    }
}
