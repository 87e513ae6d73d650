/*
 * Entity Framework context that exposes books as BookSet and connects through the config entry
 * named zzzModelContainer.
 */
namespace _0002
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public partial class zzzModelContainer : DbContext
    {
        public zzzModelContainer()
            : base("name=zzzModelContainer")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Blocks code-first model building, so the model must come from the mapping named in
            // that connection entry.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Book> BookSet { get; set; }
    }
}
