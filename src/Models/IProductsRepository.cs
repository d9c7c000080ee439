/*
 * Declares product queries, a save that reports success as a bool, and delete by ID.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IProductsRepository
    {
        IQueryable<TblProducts> Products { get; }
        bool SaveProduct(TblProducts product);
        TblProducts DeleteProduct(int productID);
    }
}
