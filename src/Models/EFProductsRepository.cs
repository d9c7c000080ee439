/*
 * Stores products and keeps the pair of Name and Category unique. SaveProduct inserts when
 * ProductID is 0 if the pair is free. Otherwise it edits that product, provided no other product
 * has the same pair. DeleteProduct removes a product by ID and returns it, or returns null when
 * none matches. Every write commits at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CalviVel.Models
{
    public class EFProductsRepository : IProductsRepository
    {
        private CalviVelDbContext context;
        public EFProductsRepository(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        public IQueryable<TblProducts> Products => context.Products;

        public bool SaveProduct(TblProducts product)
        {
            // ProductID 0 marks a new product; any other ID must match a stored product, or false
            // is returned.
            if (product.ProductID == 0)
            {
                //Insert - Save
                TblProducts Find = context.Products.Where(p => p.Category == product.Category && p.Name == product.Name).FirstOrDefault();
                // The same name is allowed in another category; only the exact name-and-category
                // pair blocks the insert.
                if (Find == null)
                {
                    var entity = context.Products.Add(product).Entity;

                    if (entity != null)
                    {
                        context.SaveChanges();
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
            {
                //Update
                List<TblProducts> ExceptProduct = context.Products.Where(p => p.ProductID != product.ProductID).ToList();

                // ExceptProduct, loaded just above, holds every other product in memory for the
                // pair test in the next line.
                TblProducts Find = context.Products.Where(p => p.ProductID == product.ProductID).FirstOrDefault();
                // The edited product is excluded, so saving it without renaming passes.
                TblProducts Exist = ExceptProduct.FirstOrDefault(p => p.Name == product.Name && p.Category == product.Category);
                if (Find != null)
                {
                    // Example: renaming product 10 to a name product 11 already uses in the same
                    // category returns false and leaves product 10 unchanged.
                    if (Exist != null)
                        return false;
                    else
                    {
                        // Only Name, Description, Price and Category are updated.
                        Find.Name = product.Name;
                        Find.Description = product.Description;
                        Find.Price = product.Price;
                        Find.Category = product.Category;
                        context.SaveChanges();
                        return true;
                    }
                }
                else
                    return false;
            }
        }

        public TblProducts DeleteProduct(int productID)
        {
            // Returns the removed product, or null without saving when productID matches nothing.
            TblProducts dbEntry = context.Products.FirstOrDefault(p => p.ProductID == productID);
            if (dbEntry != null)
            {
                context.Products.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }
    }
}
