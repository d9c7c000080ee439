/*
 * Adds a nullable string column RS_IMG to the Rolls table when applied and drops it when reverted,
 * matching the RS_IMG property of the Rolls entity in the target model.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CalviVel.Models;

namespace CalviVel.Migrations
{
    public partial class UpdateRolls23032018 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "RS_IMG",
                table: "Rolls",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting discards any values already stored in RS_IMG.
            migrationBuilder.DropColumn(
                name: "RS_IMG",
                table: "Rolls");
        }
    }
}
