/*
 * Adds two nullable string columns, UserAvatar and UserTitleColor, to the ChatMessages table, and
 * Down removes them again.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CalviVel.Migrations
{
    public partial class UpdateChatMessage_30012018 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table simply hold null and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "UserAvatar",
                table: "ChatMessages",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "UserTitleColor",
                table: "ChatMessages",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "UserAvatar",
                table: "ChatMessages");

            migrationBuilder.DropColumn(
                name: "UserTitleColor",
                table: "ChatMessages");
        }
    }
}
