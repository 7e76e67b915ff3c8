/*
 * Creates the SQLite schema: four tables with autoincrement integer keys, plus two foreign keys
 * that cascade from AlarmTypes to AlarmEntries and from AlarmEntries to CheckLogs. Each foreign
 * key column gets an index. DateTime columns are stored as TEXT, while Status, Role, IntervalDays
 * and SeverityLevel are INTEGER columns. Up creates each table before any table that references
 * it. Down drops each referencing table before the table it points at.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Galvetro.Api.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AlarmTypes has no foreign keys, so it is created first; IntervalDays and
            // SeverityLevel are plain integers with no check on their range here.
            migrationBuilder.CreateTable(
                name: "AlarmTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    IntervalDays = table.Column<int>(type: "INTEGER", nullable: false),
                    SeverityLevel = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmTypes", x => x.Id);
                });

            // AppUsers stands alone: no table references it and it references none, so its place
            // in the order does not matter.
            migrationBuilder.CreateTable(
                name: "AppUsers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Role = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppUsers", x => x.Id);
                });

            // AlarmEntries must follow AlarmTypes because its foreign key names that table;
            // DueDate and CreatedAt are DateTime values kept as SQLite TEXT.
            migrationBuilder.CreateTable(
                name: "AlarmEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AlarmTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    DueDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmEntries", x => x.Id);
                    // Cascade marks the relation so that deleting an alarm type deletes its
                    // entries, and through the next key their check logs as well.
                    table.ForeignKey(
                        name: "FK_AlarmEntries_AlarmTypes_AlarmTypeId",
                        column: x => x.AlarmTypeId,
                        principalTable: "AlarmTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CheckLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AlarmEntryId = table.Column<int>(type: "INTEGER", nullable: false),
                    CheckedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CheckedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CheckLogs", x => x.Id);
                    // CheckLogs references AlarmEntries, so it is created last, and deleting an
                    // entry takes its check logs with it.
                    table.ForeignKey(
                        name: "FK_CheckLogs_AlarmEntries_AlarmEntryId",
                        column: x => x.AlarmEntryId,
                        principalTable: "AlarmEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes on the foreign key columns serve lookups of entries by type and of logs by
            // entry, including those the cascades need.
            migrationBuilder.CreateIndex(
                name: "IX_AlarmEntries_AlarmTypeId",
                table: "AlarmEntries",
                column: "AlarmTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CheckLogs_AlarmEntryId",
                table: "CheckLogs",
                column: "AlarmEntryId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // AppUsers can go at any point because nothing depends on it; CheckLogs must be
            // dropped before AlarmEntries, and AlarmEntries before AlarmTypes, reversing the
            // foreign keys.
            migrationBuilder.DropTable(
                name: "AppUsers");

            migrationBuilder.DropTable(
                name: "CheckLogs");

            migrationBuilder.DropTable(
                name: "AlarmEntries");

            migrationBuilder.DropTable(
                name: "AlarmTypes");
        }
    }
}
