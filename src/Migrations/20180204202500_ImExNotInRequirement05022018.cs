/*
 * Adds the ImExNotInReqs table on upgrade and drops it on rollback, so Up and Down undo each
 * other; the target model in the partial class describes the schema once Up has run.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace CalviVel.Migrations
{
    public partial class ImExNotInRequirement05022018 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ID is a SQL Server identity column, so inserts leave it unset; ActionGolds and
            // CreatedDate are non-nullable, while the two strings accept null.
            migrationBuilder.CreateTable(
                name: "ImExNotInReqs",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ActionGolds = table.Column<int>(nullable: false),
                    ActionNote = table.Column<string>(nullable: true),
                    ActionType = table.Column<string>(nullable: true),
                    CreatedDate = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImExNotInReqs", x => x.ID);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every row stored in it.
            migrationBuilder.DropTable(
                name: "ImExNotInReqs");
        }
    }
}
