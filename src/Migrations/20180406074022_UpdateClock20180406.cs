/*
 * Moves the database schema one step forward or back, and records the full entity model as it
 * stands after that step. Up adds a non-nullable boolean IS_RUNNING column to the Clocks table,
 * and Down drops it again. BuildTargetModel does not touch the database. It describes every
 * entity, key, index and relationship so that Entity Framework Core's migration tooling can
 * compare this state with the next model change. The two attributes on the class bind the
 * migration to CalviVel's DbContext and give it the identifier that sets its place in the
 * migration order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CalviVel.Migrations
{
    /// <summary>
    /// Entity Framework Core applies migrations in order of this identifier. It also records each
    /// applied identifier in the database's migrations history table, so changing the string makes
    /// the migration look new and unapplied.
    /// </summary>
    [DbContext(typeof(CalviVel.Models.CalviVelDbContext))]
    [Migration("20180406074022_UpdateClock20180406")]
    public class UpdateClock20180406 : Migration
    {
        /// <summary>
        /// Adds IS_RUNNING to Clocks. A NOT NULL column added to a table that already holds rows
        /// needs a value for those rows. defaultValue false supplies it, so every existing clock
        /// comes out of this step as not running.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(name: "IS_RUNNING", table: "Clocks", nullable: false, defaultValue: false);
        }

        /// <summary>
        /// Reverses Up by dropping the column, and any values stored in it are lost. Running Up
        /// again afterwards gives every row false, not its earlier value.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "IS_RUNNING", table: "Clocks");
        }

        /// <summary>
        /// Snapshot of the whole model after Up has run, including tables this migration does not
        /// change. It must match the entity classes and mapping at this point, or the next
        /// migration computed from it will contain spurious or missing operations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The IdentityColumn strategy makes each integer key marked ValueGeneratedOnAdd below
            // a SQL Server IDENTITY column, so the database assigns key values on insert.
            modelBuilder.HasAnnotation("ProductVersion", "2.0.1-rtm-125").HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            // Scalar columns and key of CartLine. Its foreign keys are declared in the second
            // CartLine block at the end, after all principal entities.
            modelBuilder.Entity("CalviVel.Models.CartLine", b =>
                {
                    b.Property<int>("CartLineID")
                        .ValueGeneratedOnAdd();

                    // Nullable int, so a cart line can exist without a product. This makes the
                    // Product relationship below optional.
                    b.Property<int?>("ProductID");

                    b.Property<int>("Quality");

                    // Foreign key to Orders. Its name joins the principal type name with its key
                    // name, because CartLine has no navigation of its own to the order.
                    b.Property<int?>("TblOrdersOrderID");

                    b.HasKey("CartLineID");

                    // Entity Framework Core gives each foreign key column an index. This one and
                    // the next serve lookups by product and by order.
                    b.HasIndex("ProductID");

                    b.HasIndex("TblOrdersOrderID");


                    b.ToTable("CartLine");
                });

            // AccountGenerals rows, keyed by an identity int. GeneralGold is a long, so amounts
            // beyond the int range fit.
            modelBuilder.Entity("CalviVel.Models.TblAccountGeneral", b =>
                {
                    b.Property<int>("GeneralID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CancelReason");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<long>("GeneralGold");

                    b.Property<string>("GeneralReason");

                    b.Property<int>("GeneralStatus");

                    b.Property<string>("GeneralType");

                    b.Property<DateTime>("UpdatedDate");

                    b.Property<string>("UpdatedUserID");

                    b.Property<string>("UpdatedUserInGame");

                    b.Property<string>("UpdatedUserName");

                    b.Property<string>("UserEmail");

                    b.Property<string>("UserID");

                    b.Property<string>("UserInGame");

                    b.Property<string>("UserName");

                    b.HasKey("GeneralID");

                    b.ToTable("AccountGenerals");
                });

            // AccountProfits refers to a roll only through the plain RollID int. No relationship
            // is declared for it, so the model puts no foreign key constraint on Rolls.
            modelBuilder.Entity("CalviVel.Models.TblAccountProfit", b =>
                {
                    b.Property<int>("ProfitID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreatedDate");

                    b.Property<long>("ProfitGold");

                    b.Property<string>("ProfitType");

                    b.Property<int>("RollID");

                    b.Property<DateTime>("UpdatedDate");

                    b.Property<string>("UserEmail");

                    b.Property<string>("UserID");

                    b.Property<string>("UserInGame");

                    b.Property<string>("UserName");

                    b.HasKey("ProfitID");

                    b.ToTable("AccountProfits");
                });

            // MsgID is a long key with identity generation, giving the ChatMessages table a larger
            // key range than the int keys elsewhere.
            modelBuilder.Entity("CalviVel.Models.TblChatMessage", b =>
                {
                    b.Property<long>("MsgID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ChatCate");

                    b.Property<string>("Message");

                    b.Property<string>("PairedUserID");

                    b.Property<string>("PairedUserInGame");

                    b.Property<string>("PairedUserName");

                    b.Property<string>("RoleAvatar");

                    b.Property<string>("RoleAvatarSmall");

                    b.Property<string>("RoleName");

                    b.Property<string>("RoleNameFake");

                    b.Property<DateTime>("SendDate");

                    b.Property<string>("UserAvatar");

                    b.Property<string>("UserID");

                    b.Property<string>("UserInGame");

                    b.Property<string>("UserName");

                    b.Property<string>("UserTitleColor");

                    b.HasKey("MsgID");

                    b.ToTable("ChatMessages");
                });

            // The key of Clocks is the string CLOCK_CODE. IDENTITY only applies to integer types,
            // so the model-wide identity strategy does not number these rows.
            modelBuilder.Entity("CalviVel.Models.TblClock", b =>
                {
                    b.Property<string>("CLOCK_CODE")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CLOCK_DELAY");

                    b.Property<int>("CURRENT_ROLL_ID");

                    b.Property<DateTime>("CURRENT_TIME");

                    b.Property<bool>("HAVE_REPLAY");

                    // The column that Up adds. A non-nullable bool matches the nullable: false
                    // given in AddColumn, so the snapshot and the schema agree.
                    b.Property<bool>("IS_RUNNING");

                    b.Property<int>("TIME_SET");

                    b.HasKey("CLOCK_CODE");

                    b.ToTable("Clocks");
                });

            // Simple ID, Code, Contents and Remark rows in ComInfos. No unique index is declared
            // on Code.
            modelBuilder.Entity("CalviVel.Models.TblCompanyInfo", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code");

                    b.Property<string>("Contents");

                    b.Property<string>("Remark");

                    b.HasKey("ID");

                    b.ToTable("ComInfos");
                });

            // EventLogs keeps two sets of user columns. The LogBy_ columns record who acted and
            // the LogFor_ columns record whom the entry concerns, each copied as plain strings
            // instead of foreign keys.
            modelBuilder.Entity("CalviVel.Models.TblEventLog", b =>
                {
                    b.Property<int>("LogID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ActionName");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("LogBy_UserEmail");

                    b.Property<string>("LogBy_UserID");

                    b.Property<string>("LogBy_UserInGame");

                    b.Property<string>("LogBy_UserName");

                    b.Property<string>("LogContent");

                    b.Property<string>("LogFor_UserEmail");

                    b.Property<string>("LogFor_UserID");

                    b.Property<string>("LogFor_UserInGame");

                    b.Property<string>("LogFor_UserName");

                    b.Property<string>("LogType");

                    b.Property<string>("Remark");

                    b.Property<DateTime>("UpdateDate");

                    b.HasKey("LogID");

                    b.ToTable("EventLogs");
                });

            // GameServers rows, with an int Order column and name, image and remark strings.
            modelBuilder.Entity("CalviVel.Models.TblGameServer", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Order");

                    b.Property<string>("Remark");

                    b.Property<string>("ServerImg");

                    b.Property<string>("ServerName");

                    b.HasKey("ID");

                    b.ToTable("GameServers");
                });

            // Transactions stores TransactionGold as an int, while the account and log tables hold
            // gold balances as long. Values past the int range fit those columns but not this one.
            modelBuilder.Entity("CalviVel.Models.TblGoldTransaction", b =>
                {
                    b.Property<int>("TransactionID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("ApprovedDate");

                    b.Property<string>("ApprovedUser");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("CreatedUser");

                    b.Property<bool>("IsFinished");

                    b.Property<bool>("IsWIN");

                    b.Property<string>("Remark");

                    // RollID is a plain int with no declared relationship, as in AccountProfits.
                    b.Property<int>("RollID");

                    b.Property<int>("TransactionGold");

                    b.Property<string>("TransactionName");

                    b.Property<int>("TransactionStatus");

                    b.Property<string>("TransactionStatusName");

                    b.Property<string>("TransactionType");

                    b.Property<DateTime>("UpdatedDate");

                    b.Property<string>("UpdatedUser");

                    b.Property<string>("UserEmail");

                    b.Property<string>("UserID");

                    b.Property<string>("UserInGame");

                    b.Property<string>("UserName");

                    b.HasKey("TransactionID");

                    b.ToTable("Transactions");
                });

            // ImExNotInReqs rows record an action with its gold amount, type and note. They also
            // record both the user acted on and the creator, as copied string columns.
            modelBuilder.Entity("CalviVel.Models.TblImExNotInReq", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ActionGolds");

                    b.Property<string>("ActionNote");

                    b.Property<string>("ActionType");

                    b.Property<string>("ActionUserID");

                    b.Property<string>("ActionUserInGame");

                    b.Property<string>("ActionUserName");

                    b.Property<string>("CreatedByInGame");

                    b.Property<string>("CreatedByUserId");

                    b.Property<string>("CreatedByUserName");

                    b.Property<DateTime>("CreatedDate");

                    b.HasKey("ID");

                    b.ToTable("ImExNotInReqs");
                });

            // LogTransactions holds per-play amounts GoldPlay and GoldGet as int, and the
            // resulting balances GoldAfterPlay and GoldAfterGet as long.
            modelBuilder.Entity("CalviVel.Models.TblLogTransactions", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreatedTime");

                    b.Property<long>("GoldAfterGet");

                    b.Property<long>("GoldAfterPlay");

                    b.Property<int>("GoldGet");

                    b.Property<int>("GoldPlay");

                    b.Property<DateTime>("GotTime");

                    b.Property<string>("PlayType");

                    b.Property<DateTime>("PlayedTime");

                    b.Property<string>("Remark");

                    b.Property<string>("ResultType");

                    b.Property<DateTime>("RollFinishedTime");

                    b.Property<int>("RollID");

                    b.Property<DateTime>("RollStartedTime");

                    b.Property<string>("UserEmail");

                    b.Property<string>("UserID");

                    b.Property<string>("UserInGame");

                    b.Property<string>("UserName");

                    b.HasKey("ID");

                    b.ToTable("LogTransactions");
                });

            // News rows hold parallel plain, EN and JP fields for subject, title and content.
            // CategoryID and the user columns are plain ints with no relationship declared.
            modelBuilder.Entity("CalviVel.Models.TblNews", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Address");

                    b.Property<string>("AttacheFiles");

                    b.Property<int>("CategoryID");

                    b.Property<int>("CreatedByUser");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("ImageSrc");

                    b.Property<bool>("IsHomePage");

                    b.Property<string>("NewsContent");

                    b.Property<string>("NewsContentEN");

                    b.Property<string>("NewsContentJP");

                    b.Property<string>("NewsLink");

                    b.Property<string>("Remark");

                    b.Property<string>("SEO");

                    b.Property<int>("Status");

                    b.Property<string>("Subject");

                    b.Property<string>("SubjectEN");

                    b.Property<string>("SubjectJP");

                    b.Property<string>("Tags");

                    b.Property<string>("Title");

                    b.Property<string>("TitleEN");

                    b.Property<string>("TitleJP");

                    b.Property<int>("UpdatedByUser");

                    b.Property<DateTime>("UpdatedDate");

                    b.Property<int>("ViewsCount");

                    b.Property<int>("VoteCount");

                    b.HasKey("ID");

                    b.ToTable("News");
                });

            // NewsCates refers to its parent through a plain int ParentID. No self-relationship is
            // declared, so the model sets no constraint on it.
            modelBuilder.Entity("CalviVel.Models.TblNewsCategory", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CategoryLink");

                    b.Property<string>("CategoryName");

                    b.Property<string>("CategoryNameEN");

                    b.Property<string>("CategoryNameJP");

                    b.Property<int>("CreatedByUser");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("ImageSrc");

                    b.Property<int>("Order");

                    b.Property<int>("ParentID");

                    b.Property<string>("Remark");

                    b.Property<int>("UpdatedByUser");

                    b.Property<DateTime>("UpdatedDate");

                    b.HasKey("ID");

                    b.ToTable("NewsCates");
                });

            // In Orders, string properties marked IsRequired become NOT NULL columns, and the
            // others stay nullable. The monetary fields SubTotal, Tax, ShippingFee and Total are
            // double, unlike Products.Price, which is decimal.
            modelBuilder.Entity("CalviVel.Models.TblOrders", b =>
                {
                    b.Property<int>("OrderID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccountName");

                    // City is required, along with Country, Line1, Name, PaymentMethod,
                    // PhoneNumber and State. Line2, Line3, Zip, Email and AccountName may be null.
                    b.Property<string>("City")
                        .IsRequired();

                    b.Property<string>("Country")
                        .IsRequired();

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("Email");

                    b.Property<string>("Line1")
                        .IsRequired();

                    b.Property<string>("Line2");

                    b.Property<string>("Line3");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<DateTime>("PaymentDate");

                    b.Property<string>("PaymentMethod")
                        .IsRequired();

                    b.Property<string>("PhoneNumber")
                        .IsRequired();

                    b.Property<bool>("Shipped");

                    b.Property<double>("ShippingFee");

                    b.Property<string>("State")
                        .IsRequired();

                    b.Property<double>("SubTotal");

                    b.Property<double>("Tax");

                    b.Property<double>("Total");

                    b.Property<string>("Zip");

                    b.HasKey("OrderID");

                    b.ToTable("Orders");
                });

            // Products requires Category, Description and Name. Price is decimal, so on SQL Server
            // it maps to a fixed-precision column instead of a floating-point one.
            modelBuilder.Entity("CalviVel.Models.TblProducts", b =>
                {
                    b.Property<int>("ProductID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Category")
                        .IsRequired();

                    b.Property<string>("Description")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("PresentImage");

                    b.Property<decimal>("Price");

                    b.HasKey("ProductID");

                    b.ToTable("Products");
                });

            // Rolls holds the columns of a round: start, finish and duration, status, totals and
            // counts for TAI and XIU, and audit user columns. They are copied as plain strings
            // with no relationships.
            modelBuilder.Entity("CalviVel.Models.TblRoll", b =>
                {
                    b.Property<int>("RollID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("ChotKeoDate");

                    b.Property<string>("ChotKeoUser");

                    b.Property<string>("ChotKeoUserName");

                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("CreatedUser");

                    b.Property<string>("CreatedUserName");

                    b.Property<int>("Duration_Time");

                    b.Property<DateTime>("Finished_Time");

                    b.Property<string>("GoRolling");

                    b.Property<string>("RS_IMG");

                    b.Property<int>("RollStatus");

                    b.Property<DateTime>("Started_Time");

                    b.Property<string>("TAI_XIU");

                    b.Property<int>("Total_Nguoi_Dat_TAI");

                    b.Property<int>("Total_Nguoi_Dat_XIU");

                    // Total_TAI and Total_XIU are long, while the counts Total_Nguoi_Dat_TAI and
                    // Total_Nguoi_Dat_XIU are int.
                    b.Property<long>("Total_TAI");

                    b.Property<long>("Total_XIU");

                    b.Property<DateTime>("UpdatedDate");

                    b.Property<string>("UpdatedUser");

                    b.Property<string>("UpdatedUserName");

                    b.HasKey("RollID");

                    b.ToTable("Rolls");
                });

            // Settings requires SettingCode to be non-null, but no unique index is declared. The
            // model therefore allows two rows with the same code.
            modelBuilder.Entity("CalviVel.Models.TblSettings", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("SettingCode")
                        .IsRequired();

                    b.Property<string>("SettingContent");

                    b.Property<string>("SettingRemark");

                    b.HasKey("ID");

                    b.ToTable("Settings");
                });

            // A second builder call for CartLine adds only relationships. Entity Framework Core
            // merges it with the earlier CartLine block, so the columns and key are not declared
            // twice.
            modelBuilder.Entity("CalviVel.Models.CartLine", b =>
                {
                    // Links CartLine.Product to Products through ProductID. WithMany() has no
                    // argument because Products has no collection of cart lines, and the int? key
                    // makes the link optional.
                    b.HasOne("CalviVel.Models.TblProducts", "Product")
                        .WithMany()
                        .HasForeignKey("ProductID");

                    // No navigation name is given on the CartLine side, so only TblOrders exposes
                    // the Lines collection. The foreign key is the TblOrdersOrderID column
                    // declared above.
                    b.HasOne("CalviVel.Models.TblOrders")
                        .WithMany("Lines")
                        .HasForeignKey("TblOrdersOrderID");
                });
        }
    }
}
