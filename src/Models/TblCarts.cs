/*
 * Stores cart lines in the session as JSON. GetCart loads a saved cart or starts an empty one,
 * then attaches the session. AddItem and Clear change the lines and then write or remove the
 * session entry, so the session follows every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviVel.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace CalviVel.Models
{
    // The shopping cart, kept in the session under "Cart".
    public class TblCarts
    {
        /// <summary>
        /// JsonProperty makes this private list the part of the cart that is serialized; Session
        /// and Lines are excluded.
        /// </summary>
        [JsonProperty]
        private List<CartLine> lineCollection = new List<CartLine>();

        [JsonIgnore]
        public ISession Session { get; set; }

        public static TblCarts GetCart(IServiceProvider services)
        {
            // When the accessor resolves to null, session is null, and the cart lives in memory
            // only because AddItem and Clear skip their session writes.
            ISession session = services.GetRequiredService<IHttpContextAccessor>()?.HttpContext.Session;
            TblCarts cart = session?.GetJson<TblCarts>("Cart") ?? new TblCarts();
            cart.Session = session;
            return cart;
        }

        public void AddItem(TblProducts product, int quantity)
        {
            // Lines are matched by ProductID, so adding the same product twice merges the
            // quantities; adding 2 and then 3 gives one line with Quality 5.
            CartLine line = lineCollection.FirstOrDefault(p => p.Product.ProductID == product.ProductID);
            if (line == null)
                lineCollection.Add(new CartLine { Product = product, Quality = quantity });
            else
                line.Quality += quantity;
            Session?.SetJson("Cart", this);
        }

        /// <summary>
        /// Sums Price times Quality over all lines, so an empty cart gives 0. Lines of 2.5 × 4 and
        /// 1 × 3 give 13.
        /// </summary>
        public decimal ComputeTotalValue() => lineCollection.Sum(e => e.Product.Price * e.Quality);

        public void Clear()
        {
            lineCollection.Clear();
            // The session key is removed rather than overwritten with an empty cart.
            Session?.Remove("Cart");
        }

        [JsonIgnore]
        public IEnumerable<CartLine> Lines => lineCollection;
    }
}
