/*
 * Prints on one line every Digit in the Number table that is even and above 6, then waits for a
 * key.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Data.Linq;

class Program
{
   public static int Main()
   {
       string connectionString=ConfigurationManager.ConnectionStrings["abc"].ConnectionString;
       DataContext dataContext = new DataContext(connectionString);
       Table<Number> table = dataContext.GetTable<Number>();
       // The query runs only when the loop below enumerates it: 8 passes, while 6 and 7 fail.
       var result = table.Where(val => val.Digit % 2 == 0 && val.Digit>6);
       foreach (Number number in result)
       {
           Console.Write("{0} ",number.Digit);
       }
       
       Console.WriteLine();
       Console.ReadKey();
       return 0;
   }
}
