/*
 * Seeds the book table with five books when it is empty, then writes every book's name, amount and
 * two-decimal price, one per line, into each of two labels.
 */
using System;
using System.Linq;

namespace _0002
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            zzzModelContainer context = new zzzModelContainer();

            // Seeding happens only on an empty table, so later loads reuse the saved rows instead
            // of adding duplicates.
            if (context.BookSet.Count() == 0)
            {
                context.BookSet.Add(new Book { Name = "Мертвые души", Amount = 5, Price = 10.25M });
                context.BookSet.Add(new Book { Name = "Дубровский", Amount = 10, Price = 12.45M });
                context.BookSet.Add(new Book { Name = "Вечера на хутрое", Amount = 15, Price = 13.85M });
                context.BookSet.Add(new Book { Name = "Мцыри", Amount = 20, Price = 18.15M });
                context.BookSet.Add(new Book { Name = "Онегин", Amount = 25, Price = 21.70M });

                context.SaveChanges();
            }

            foreach (Book val in context.BookSet)
            {
                // Appends to the label's existing text, so 12.45M prints as 12.45 using the
                // current culture's decimal separator.
                Label1.Text = Label1.Text + val.Name + " " + val.Amount + " " + string.Format("{0:f2}", val.Price) + "<br />";
            }

            foreach (Book val in context.BookSet)
            {
                Label2.Text = Label2.Text + val.Name + " " + val.Amount + " " + string.Format("{0:f2}", val.Price) + "<br />";
            }

            context.Dispose();
        }
    }
}
