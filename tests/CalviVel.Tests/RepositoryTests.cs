/*
 * Resolves each listed repository interface from the site's DI container. For a few of them, it
 * saves a row through one scope and reads it back through another. A code from SiteFactory.Unique
 * marks the rows, so the other contents of the shared database do not matter.
 */
using System;
using System.Linq;
using CalviVel.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalviVel.Tests
{
    // Every repository is registered in DI and works against the database, those no screen calls included.
    public class RepositoryTests
    {
        /// <summary>
        /// The shared factory; its Services provide the container the repositories are resolved
        /// from.
        /// </summary>
        private SiteFactory site = SiteFactory.Shared;

        [Fact]
        public void EveryRepositoryResolvesAndTheUnusedOnesSaveAndReadRows()
        {
            // Seventeen interfaces; GetRequiredService throws for any one that is not registered.
            Type[] repositories = { typeof(IAccountGeneral), typeof(IAccountProfit), typeof(IAspNetRolesExtend), typeof(IChatMessage),
                typeof(IClock), typeof(ICompanyInfoRepository), typeof(IEventLog), typeof(IGameServerRepository),
                typeof(IGoldTransactionRepository), typeof(IImExNotInReq), typeof(ILogTransactions), typeof(INewsCategoryRepository),
                typeof(INewsRepository), typeof(IOrderRepository), typeof(IProductsRepository), typeof(IRollRepository), typeof(ISettingsRepository) };
            // Every row this test writes carries the code, so Single finds exactly its own rows.
            string code = SiteFactory.Unique("r");
            // Repositories are resolved from a scope, so scoped registrations work outside a
            // request.
            using (IServiceScope scope = site.Services.CreateScope())
            {
                IServiceProvider sp = scope.ServiceProvider;
                Assert.All(repositories, t => Assert.NotNull(sp.GetRequiredService(t)));

                INewsCategoryRepository cates = sp.GetRequiredService<INewsCategoryRepository>();
                Assert.True(cates.SaveCategory(new TblNewsCategory { CategoryName = "Tin " + code, CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now }));
                // SaveCategory returns only a bool, so the category's ID is read back by its
                // unique name.
                int cateId = cates.NewsCates.Single(c => c.CategoryName == "Tin " + code).ID;
                INewsRepository news = sp.GetRequiredService<INewsRepository>();
                Assert.True(news.SaveNews(new TblNews { Title = "Bài " + code, CategoryID = cateId, CreatedDate = DateTime.Now, UpdatedDate = DateTime.Now }));
                // A second news row without dates makes SaveNews return false rather than throw.
                Assert.False(news.SaveNews(new TblNews { Title = "Bài " + code, CategoryID = cateId }));
                ICompanyInfoRepository infos = sp.GetRequiredService<ICompanyInfoRepository>();
                Assert.True(infos.SaveInfo(new TblCompanyInfo { Code = code, Contents = "Công ty" }));
                IEventLog logs = sp.GetRequiredService<IEventLog>();
                Assert.True(logs.AddEventLog(new TblEventLog { ActionName = code, LogContent = "đã ghi", CreatedDate = DateTime.Now, UpdateDate = DateTime.Now }));
            }
            // A second scope gives new repository instances, so the reads below show what was
            // saved, not what the first scope still held.
            using (IServiceScope scope = site.Services.CreateScope())
            {
                IServiceProvider sp = scope.ServiceProvider;
                TblNews saved = sp.GetRequiredService<INewsRepository>().News.Single(n => n.Title == "Bài " + code);
                Assert.Equal("Tin " + code, sp.GetRequiredService<INewsCategoryRepository>().NewsCates.Single(c => c.ID == saved.CategoryID).CategoryName);
                Assert.Equal("Công ty", sp.GetRequiredService<ICompanyInfoRepository>().CompanyInfos.Single(c => c.Code == code).Contents);
                Assert.Equal("đã ghi", sp.GetRequiredService<IEventLog>().EventLogs.Single(l => l.ActionName == code).LogContent);
            }
        }
    }
}
