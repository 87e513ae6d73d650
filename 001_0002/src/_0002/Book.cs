/*
 * Plain mutable data holder pairing an integer identifier, name, amount and decimal price.
 */
namespace _0002
{
    public class Book
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
    }
}
