/*
 * Adds two nullable text columns, RoleAvatar and RoleNameFake, to ChatMessages, and Down drops the
 * same two so the step can be undone.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CalviVel.Migrations
{
    public partial class UpdateChatMessage30012018_2300 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable lets existing chat rows take the new columns without a default value.
            migrationBuilder.AddColumn<string>(
                name: "RoleAvatar",
                table: "ChatMessages",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RoleNameFake",
                table: "ChatMessages",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values already stored in them.
            migrationBuilder.DropColumn(
                name: "RoleAvatar",
                table: "ChatMessages");

            migrationBuilder.DropColumn(
                name: "RoleNameFake",
                table: "ChatMessages");
        }
    }
}
