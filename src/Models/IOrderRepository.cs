/*
 * Declares order queries and a save that returns an int, which OrderController treats as the order
 * ID.
 */
using System.Linq;

namespace CalviVel.Models
{
    public interface IOrderRepository
    {
        IQueryable<TblOrders> Orders { get; }
        int SaveOrder(TblOrders order);
    }
}
