/*
 * Saves orders together with their lines, and queries orders with the lines and each line's
 * product loaded. SaveOrder returns the new or existing OrderID, or 0 when saving throws.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFOrderRepository : IOrderRepository
    {
        private CalviVelDbContext context;
        public EFOrderRepository(CalviVelDbContext _ctx)
        {
            context = _ctx;
        }
        /// <summary>
        /// Eager loading means each queried order arrives with Lines and each line's Product filled
        /// in.
        /// </summary>
        public IQueryable<TblOrders> Orders =>
               context.Orders.Include(o => o.Lines)
               .ThenInclude(l => l.Product);
        public int SaveOrder(TblOrders order)
        {
            try
            {
                // Attaching the line products first makes products that already have keys count as
                // stored rows, so adding the order does not insert copies of them.
                context.AttachRange(order.Lines.Select(l => l.Product));
                // An order with a nonzero OrderID is not added; SaveChanges then writes only what
                // the context already tracks.
                if (order.OrderID == 0)
                {
                    order = context.Orders.Add(order).Entity;
                }
                context.SaveChanges();
                // After SaveChanges, a newly added order carries the generated OrderID.
                return order.OrderID;
            }
            catch
            {
                // 0 signals failure, which is also the OrderID of an order not yet saved.
                return 0;
            }
        }
    }
}
