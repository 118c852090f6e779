/*
 * Builds the complete SQL Server schema of ApplicationDbContext and removes it again. Up first
 * creates the tables that point at no other table. It then adds the tables that reference them,
 * level by level: the Identity link tables and customer satellites, then invoices, payments,
 * divisions and vehicles, then the notes, invoice children and service transactions, and finally
 * the four booking kinds with their children. The indexes are added once every table exists. Down
 * drops each referencing table before the table it references and ends with CorporateCustomers.
 * The types, precisions, delete rules and unique indexes restate what OnModelCreating and the
 * entity configurations produce, so a model change needs a matching schema change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SaudiOperationsCRM.Infrastructure.Persistence.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20261210160427_InitialCreate")]
public partial class InitialCreate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Airline master list. The IATA code is capped at three characters and made unique by
        // IX_Airlines_IataCode further down. Airline is one of the six entities the context
        // soft-deletes, yet the unique index also covers rows with IsDeleted set. A soft-deleted
        // airline therefore keeps its code, and inserting a new row with that code fails.
        // FlightSegments refers to this table with a restricting foreign key.
        migrationBuilder.CreateTable(
            name: "Airlines",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                IataCode = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                CountryCode = table.Column<string>(type: "nvarchar(2)", maxLength: 2, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                // Like each int key created here, Id is an identity column seeded at 1 and
                // stepping by 1. SQL Server assigns it on insert and EF reads it back during
                // SaveChanges, so a new entity has no usable Id before that save. This is why the
                // context builds the status-history rows only after the first save pass.
                table.PrimaryKey("PK_Airlines", x => x.Id);
            });

        // Settings keyed by a unique Key. Key is nvarchar(450) rather than nvarchar(max) because
        // SQL Server cannot use an nvarchar(max) column as an index key, and 450 is the length EF
        // gives indexed strings that have no configured length. Permissions.Code,
        // TaxConfigurations.Code and DocumentSequences.DocumentType get the same length for their
        // unique indexes. Group, Value and Description stay unbounded.
        migrationBuilder.CreateTable(
            name: "ApplicationSettings",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Group = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Key = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                // CreatedAt, CreatedBy, UpdatedAt, UpdatedBy and IsDeleted recur on most tables.
                // For AuditableEntity types the context's BeforeSave fills them: CreatedAt and
                // CreatedBy on insert, UpdatedAt and UpdatedBy on a modified save. The values are
                // the clock's UTC time (or DateTime.UtcNow) and the current user name (or
                // "system"). UpdatedAt therefore stays null until a row's first modified save.
                table.PrimaryKey("PK_ApplicationSettings", x => x.Id);
            });

        // Identity's role table plus the Description column from ApplicationRole. The string
        // ConcurrencyStamp here is Identity's own concurrency value. It is separate from the
        // uniqueidentifier stamps that the context renews for IConcurrencyAware entities.
        // Permissions attach to a role through RolePermissions rows that point at this Id.
        migrationBuilder.CreateTable(
            name: "AspNetRoles",
            columns: table => new
            {
                Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                NormalizedName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetRoles", x => x.Id);
            });

        // Identity's user table plus FullName, IsActive and LastLoginAt from ApplicationUser.
        // FullName is nvarchar(150) because OnModelCreating sets that length, so a longer name
        // fails when saved. IsActive is a non-null bit with no database default, so a row inserted
        // outside EF must supply it. LastLoginAt is nullable and holds null until a value is set.
        // UserName, Email and their normalized forms are capped at 256 characters.
        migrationBuilder.CreateTable(
            name: "AspNetUsers",
            columns: table => new
            {
                Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                FullName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false),
                LastLoginAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                NormalizedUserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                Email = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                NormalizedEmail = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                EmailConfirmed = table.Column<bool>(type: "bit", nullable: false),
                PasswordHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                SecurityStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PhoneNumberConfirmed = table.Column<bool>(type: "bit", nullable: false),
                TwoFactorEnabled = table.Column<bool>(type: "bit", nullable: false),
                LockoutEnd = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                LockoutEnabled = table.Column<bool>(type: "bit", nullable: false),
                AccessFailedCount = table.Column<int>(type: "int", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetUsers", x => x.Id);
            });

        // Audit trail rows. The table has no CreatedAt, UpdatedAt or IsDeleted columns, so the
        // context's save stamping has nothing to set here and the row's own Timestamp is the only
        // time recorded. UserId is a plain string with no foreign key to AspNetUsers, so audit
        // rows neither block a user's deletion nor go with it. EntityId is stored as text, so keys
        // of any type fit.
        migrationBuilder.CreateTable(
            name: "AuditLogs",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                UserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UserName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Action = table.Column<string>(type: "nvarchar(max)", nullable: false),
                EntityName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                EntityId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                NewValues = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AuditLogs", x => x.Id);
            });

        // Billing periods with a name of up to 50 characters and a start and end date. Status is
        // stored as an int, like the other Status columns in this schema. Where such a column maps
        // an enum, renumbering the enum members changes what the stored rows mean.
        migrationBuilder.CreateTable(
            name: "BillingPeriods",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Name = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                StartDate = table.Column<DateOnly>(type: "date", nullable: false),
                EndDate = table.Column<DateOnly>(type: "date", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_BillingPeriods", x => x.Id);
                // The end must not come before the start. A one-day period with StartDate and
                // EndDate on the same date passes. A row whose EndDate is the day before its
                // StartDate is rejected by SQL Server on SaveChanges, whatever the application
                // checked first. The unique index created later also rejects a second period with
                // exactly the same start and end.
                table.CheckConstraint("CK_BillingPeriods_Dates", "[EndDate] >= [StartDate]");
            });

        // The issuing company's details. Every text column is nvarchar(max) with no index, so the
        // database keeps neither the CR number nor the VAT number unique. Company is one of the
        // context's restricted principals, so Invoices points here with a restricting key, and a
        // company that still has invoices cannot be deleted.
        migrationBuilder.CreateTable(
            name: "Companies",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                NameEn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CrNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                VatNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                BuildingNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Street = table.Column<string>(type: "nvarchar(max)", nullable: true),
                District = table.Column<string>(type: "nvarchar(max)", nullable: true),
                City = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PostalCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                AdditionalNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CountryCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Phone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                BankName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Iban = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDefault = table.Column<bool>(type: "bit", nullable: false),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Companies", x => x.Id);
            });

        // Corporate customers, hidden from queries by the context's IsDeleted filter. No index is
        // created on CustomerCode, CrNumber or VatNumber, so the database does not keep them
        // unique. OutstandingBalance is decimal(18,2), the precision the context gives amounts
        // left unconfigured: 16 digits before the point and two after. PaymentTermsDays and
        // PricingMode are ints, and Invoices has columns of the same names.
        migrationBuilder.CreateTable(
            name: "CorporateCustomers",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CustomerCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CrNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                VatNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Category = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                StatusReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                AccountManagerUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                AccountManagerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PaymentTermsDays = table.Column<int>(type: "int", nullable: false),
                PricingMode = table.Column<int>(type: "int", nullable: false),
                Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Mobile = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Website = table.Column<string>(type: "nvarchar(max)", nullable: true),
                OutstandingBalance = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                ActivatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                // Nearly every business table points at this key. The context lists
                // CorporateCustomer among its restricted principals, so the required links from
                // the customer satellites, invoices, payments, service transactions and bookings
                // all restrict. Deleting a customer row that still has any of them fails in the
                // database, so such a customer can only be hidden through IsDeleted.
                table.PrimaryKey("PK_CorporateCustomers", x => x.Id);
            });

        // Currency settings. Code has no index, so the database accepts two rows with the same
        // code. DecimalPlaces is a plain int with no check on its range.
        migrationBuilder.CreateTable(
            name: "CurrencyConfigurations",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Symbol = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DecimalPlaces = table.Column<int>(type: "int", nullable: false),
                IsBaseCurrency = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CurrencyConfigurations", x => x.Id);
            });

        // Customer ledger entries. CorporateCustomerId has no foreign key here, unlike the
        // customer satellite tables, so a ledger row is not checked against CorporateCustomers and
        // does not block a customer's deletion. ReferenceType, ReferenceId and ReferenceNumber
        // name the source document by a type name, an int id and a number instead of a typed key.
        // Debit, Credit and RunningBalance each take two decimal places.
        migrationBuilder.CreateTable(
            name: "CustomerLedgers",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                EntryDate = table.Column<DateOnly>(type: "date", nullable: false),
                EntryType = table.Column<int>(type: "int", nullable: false),
                ReferenceType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ReferenceId = table.Column<int>(type: "int", nullable: false),
                ReferenceNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Debit = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                Credit = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                RunningBalance = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerLedgers", x => x.Id);
            });

        // Number counters, one row per document type and year (unique index below).
        // DocumentNumberGenerator writes this table with raw SQL. Its INSERT names DocumentType,
        // Year, Prefix, LastNumber and ConcurrencyStamp, which are exactly the non-identity
        // columns. It passes a new Guid because ConcurrencyStamp is non-null with no database
        // default. LastNumber is bigint and starts at 0. Each number handed out moves LastNumber
        // through an UPDATE guarded by WHERE LastNumber equal to the value just read.
        migrationBuilder.CreateTable(
            name: "DocumentSequences",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                DocumentType = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Year = table.Column<int>(type: "int", nullable: false),
                Prefix = table.Column<string>(type: "nvarchar(max)", nullable: false),
                LastNumber = table.Column<long>(type: "bigint", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_DocumentSequences", x => x.Id);
            });

        // Drivers, hidden by the context's soft-delete filter. EmployeeCode and LicenseNumber are
        // each unique, and soft-deleted rows count too, so a deleted driver's licence number
        // blocks a new row with the same number. ConcurrencyStamp serves the context's check for
        // IConcurrencyAware types: it is replaced on each modified save and compared in the
        // UPDATE's WHERE clause. A save made from a stale copy then matches zero rows, and EF
        // raises a concurrency exception.
        migrationBuilder.CreateTable(
            name: "Drivers",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                EmployeeCode = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                Email = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                Mobile = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                Nationality = table.Column<string>(type: "nvarchar(2)", maxLength: 2, nullable: false),
                LicenseNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                LicenseType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                LicenseExpiry = table.Column<DateOnly>(type: "date", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                Languages = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Drivers", x => x.Id);
            });

        // Sign-in attempts. UserName is required but UserId may be null, so an attempt can be
        // stored without an account id. Like AuditLogs, the table has no audit columns and carries
        // its own Timestamp. Succeeded and FailureReason hold the outcome.
        migrationBuilder.CreateTable(
            name: "LoginHistories",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                UserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UserName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Succeeded = table.Column<bool>(type: "bit", nullable: false),
                Channel = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                FailureReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UserAgent = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_LoginHistories", x => x.Id);
            });

        // Outgoing notification log. RelatedEntity and RelatedEntityId name the subject row by
        // type name and int id, with no foreign key. SentAt and Error are both nullable, so a row
        // can exist without either.
        migrationBuilder.CreateTable(
            name: "NotificationLogs",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Channel = table.Column<int>(type: "int", nullable: false),
                Recipient = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Subject = table.Column<string>(type: "nvarchar(max)", nullable: false),
                RelatedEntity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                RelatedEntityId = table.Column<int>(type: "int", nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                SentAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Error = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_NotificationLogs", x => x.Id);
            });

        // Permission catalogue. Code is nvarchar(450) and unique through IX_Permissions_Code, as
        // OnModelCreating sets. Module and Description are free text. The table has no audit
        // columns, so the context's stamping skips these rows.
        migrationBuilder.CreateTable(
            name: "Permissions",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Module = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Permissions", x => x.Id);
            });

        // Booking status history, filled with the rows the context's AddStatusHistory builds from
        // BookingStatusChangedEvent. Division, SourceType, SourceId, BookingReference, FromStatus,
        // ToStatus, Reason and ChangedAt come from the event. ChangedBy holds the current user
        // name or "system". FromStatus is nullable and ToStatus is not. ChangedBy is capped at 150
        // characters and Reason at 500, so a longer value makes the second save pass fail.
        migrationBuilder.CreateTable(
            name: "ServiceStatusHistory",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Division = table.Column<int>(type: "int", nullable: false),
                SourceType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                SourceId = table.Column<int>(type: "int", nullable: false),
                BookingReference = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                FromStatus = table.Column<int>(type: "int", nullable: true),
                ToStatus = table.Column<int>(type: "int", nullable: false),
                ChangedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ChangedBy = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                Reason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                // The index created later on SourceType and SourceId serves reading one booking's
                // history. SourceId has no foreign key; the SourceType text names the kind of
                // source it belongs to.
                table.PrimaryKey("PK_ServiceStatusHistory", x => x.Id);
            });

        // Tax calculation audit rows. The document is named by DocumentType text, DocumentId and
        // DocumentReference. VatRate takes four decimal places, the context's rule for any VatRate
        // column, and the taxable, VAT and total amounts take two. RoundingRule and LineCount are
        // stored as given. No key links these rows to the invoice tables.
        migrationBuilder.CreateTable(
            name: "TaxCalculationAudits",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                DocumentType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DocumentId = table.Column<int>(type: "int", nullable: false),
                DocumentReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                PricingMode = table.Column<int>(type: "int", nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                RoundingRule = table.Column<string>(type: "nvarchar(max)", nullable: false),
                LineCount = table.Column<int>(type: "int", nullable: false),
                CalculatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TaxCalculationAudits", x => x.Id);
            });

        // Tax codes with their rates, hidden by the context's soft-delete filter. Rate is
        // decimal(9,4) as OnModelCreating sets, and holds a fraction: 15% is stored as 0.1500, and
        // the largest storable value is 99999.9999. Code stays unique across deleted rows too. A
        // null EffectiveTo leaves the range open at the end. Business divisions, service
        // transaction lines and every charge table refer to these rows, and all those links
        // restrict deletion.
        migrationBuilder.CreateTable(
            name: "TaxConfigurations",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Category = table.Column<int>(type: "int", nullable: false),
                Rate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                ExemptionReasonCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ExemptionReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                EffectiveFrom = table.Column<DateOnly>(type: "date", nullable: false),
                EffectiveTo = table.Column<DateOnly>(type: "date", nullable: true),
                IsDefault = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TaxConfigurations", x => x.Id);
            });

        // Vehicle categories with daily, weekly and monthly rates at two decimal places.
        // VehicleCategory is not among the six entities with a soft-delete filter, so rows with
        // IsDeleted set still appear in queries unless a query filters them itself.
        migrationBuilder.CreateTable(
            name: "VehicleCategories",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                NameEn = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                DailyRate = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                WeeklyRate = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                MonthlyRate = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                SeatingCapacity = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_VehicleCategories", x => x.Id);
                // DailyRate must be strictly positive, while the weekly and monthly rates may be
                // zero. A category with daily 150.00, weekly 0 and monthly 0 is accepted. One with
                // a daily rate of 0 is rejected by SQL Server on save.
                table.CheckConstraint("CK_VehicleCategories_Rates", "[DailyRate] > 0 AND [WeeklyRate] >= 0 AND [MonthlyRate] >= 0");
            });

        // ZATCA processing log. ZatcaInvoiceId is nullable and has no foreign key, so an entry
        // need not belong to a ZATCA record and is not checked against ZatcaInvoices. IsError
        // flags the entry. OccurredAt is kept apart from the CreatedAt stamp the context sets.
        migrationBuilder.CreateTable(
            name: "ZatcaAuditLogs",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ZatcaInvoiceId = table.Column<int>(type: "int", nullable: true),
                Action = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                IsError = table.Column<bool>(type: "bit", nullable: false),
                OccurredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ZatcaAuditLogs", x => x.Id);
            });

        // Certificates per Environment. EncryptedSecret is nvarchar(max) and gets no value
        // converter in OnModelCreating, so the column stores the property value exactly as it was
        // set. ZatcaCertificate is a restricted principal in the context.
        // ZatcaSubmissions.ZatcaCertificateId, however, is created without a foreign key, so no
        // constraint in this schema refers to this table.
        migrationBuilder.CreateTable(
            name: "ZatcaCertificates",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Environment = table.Column<int>(type: "int", nullable: false),
                Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                EgsSerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CertificateType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ValidFrom = table.Column<DateTime>(type: "datetime2", nullable: true),
                ValidTo = table.Column<DateTime>(type: "datetime2", nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                EncryptedSecret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ZatcaCertificates", x => x.Id);
            });

        // The ZATCA record of a document, unique per DocumentType and DocumentId through
        // OnModelCreating's index. DocumentType is an int here, unlike the string DocumentType of
        // DocumentSequences and TaxCalculationAudits. InvoiceCounterValue is bigint.
        // PreviousInvoiceHash is required while InvoiceHash is nullable, so a row can be stored
        // with no hash of its own but never without a previous-hash value.
        migrationBuilder.CreateTable(
            name: "ZatcaInvoices",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                DocumentType = table.Column<int>(type: "int", nullable: false),
                DocumentId = table.Column<int>(type: "int", nullable: false),
                DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Uuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                InvoiceType = table.Column<int>(type: "int", nullable: false),
                InvoiceCounterValue = table.Column<long>(type: "bigint", nullable: false),
                InvoiceHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PreviousInvoiceHash = table.Column<string>(type: "nvarchar(max)", nullable: false),
                XmlContent = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsSigned = table.Column<bool>(type: "bit", nullable: false),
                QrCodeBase64 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                LastError = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IssueDateTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                CurrencyCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                AccountingSellerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ValidationWarnings = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ValidationErrors = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ZatcaInvoices", x => x.Id);
            });

        // Identity role claims, each tied to one role.
        migrationBuilder.CreateTable(
            name: "AspNetRoleClaims",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                // Cascade: the database removes a role's claims together with the role.
                table.ForeignKey(
                    name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                    column: x => x.RoleId,
                    principalTable: "AspNetRoles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Identity user claims, removed with their user through the cascading key below.
        migrationBuilder.CreateTable(
            name: "AspNetUserClaims",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                table.ForeignKey(
                    name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                    column: x => x.UserId,
                    principalTable: "AspNetUsers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // External login links keyed by provider and the provider's key, so one external account
        // maps to at most one user. UserId is indexed separately and cascades from the user.
        migrationBuilder.CreateTable(
            name: "AspNetUserLogins",
            columns: table => new
            {
                LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                ProviderKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                ProviderDisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UserId = table.Column<string>(type: "nvarchar(450)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                table.ForeignKey(
                    name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                    column: x => x.UserId,
                    principalTable: "AspNetUsers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // User-to-role membership rows.
        migrationBuilder.CreateTable(
            name: "AspNetUserRoles",
            columns: table => new
            {
                UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false)
            },
            constraints: table =>
            {
                // The composite key lets a user hold a given role only once. Its leading UserId
                // column also serves lookups by user, so only RoleId gets its own index later.
                table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                // Both keys cascade, so removing a role or a user removes the membership rows. The
                // two paths start at different tables, which SQL Server accepts.
                table.ForeignKey(
                    name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                    column: x => x.RoleId,
                    principalTable: "AspNetRoles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                    column: x => x.UserId,
                    principalTable: "AspNetUsers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Identity tokens keyed by user, provider and token name, so each user has at most one
        // value per provider and name. The user key cascades.
        migrationBuilder.CreateTable(
            name: "AspNetUserTokens",
            columns: table => new
            {
                UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                table.ForeignKey(
                    name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                    column: x => x.UserId,
                    principalTable: "AspNetUsers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Customer activity timeline. OccurredAt is the activity's own time, kept apart from
        // CreatedAt, which records when the row was saved.
        migrationBuilder.CreateTable(
            name: "CustomerActivities",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                OccurredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ActivityType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerActivities", x => x.Id);
                // Restrict. CorporateCustomer is one of the context's restricted principals, and
                // OnModelCreating turns a convention cascade onto it into Restrict. Deleting a
                // customer that still has activity rows therefore fails instead of deleting them.
                // The other customer satellites below carry the same rule.
                table.ForeignKey(
                    name: "FK_CustomerActivities_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Customer addresses with a Type stored as an int. No index constrains IsDefault, so the
        // database allows several default addresses for one customer.
        migrationBuilder.CreateTable(
            name: "CustomerAddresses",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Type = table.Column<int>(type: "int", nullable: false),
                BuildingNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Street = table.Column<string>(type: "nvarchar(max)", nullable: true),
                District = table.Column<string>(type: "nvarchar(max)", nullable: true),
                City = table.Column<string>(type: "nvarchar(max)", nullable: true),
                PostalCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                AdditionalNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ShortAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CountryCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDefault = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerAddresses", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerAddresses_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Customer contacts. IsPrimary and IsBilling are plain flags with no index, so the
        // database does not limit how many contacts of a customer carry either.
        migrationBuilder.CreateTable(
            name: "CustomerContacts",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                JobTitle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Mobile = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsPrimary = table.Column<bool>(type: "bit", nullable: false),
                IsBilling = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerContacts", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerContacts_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Customer contracts. DiscountPercent is decimal(9,4) from OnModelCreating and holds a
        // percentage, not a fraction. A 7.5% discount is stored as 7.5000, whereas
        // TaxConfigurations.Rate stores 15% as 0.1500.
        migrationBuilder.CreateTable(
            name: "CustomerContracts",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                ContractNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                StartDate = table.Column<DateOnly>(type: "date", nullable: false),
                EndDate = table.Column<DateOnly>(type: "date", nullable: false),
                DiscountPercent = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                Terms = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerContracts", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerContracts_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Credit limits over time. Amount is decimal(18,2), and a null EffectiveTo leaves the
        // range open at the end. ApprovedBy and Reason are optional text.
        migrationBuilder.CreateTable(
            name: "CustomerCreditLimits",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Amount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                EffectiveFrom = table.Column<DateOnly>(type: "date", nullable: false),
                EffectiveTo = table.Column<DateOnly>(type: "date", nullable: true),
                ApprovedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Reason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerCreditLimits", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerCreditLimits_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Customer files. FileName and StoredFileName are separate columns, so the name shown can
        // differ from the name stored. SizeBytes is bigint: an int would stop at 2,147,483,647
        // bytes, about 2 GiB, while bigint holds larger sizes.
        migrationBuilder.CreateTable(
            name: "CustomerDocuments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                FileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                StoredFileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ContentType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                SizeBytes = table.Column<long>(type: "bigint", nullable: false),
                ExpiryDate = table.Column<DateOnly>(type: "date", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerDocuments", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerDocuments_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Free-text notes. Author is nullable and separate from the CreatedBy stamp the context
        // writes.
        migrationBuilder.CreateTable(
            name: "CustomerNotes",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Author = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CustomerNotes", x => x.Id);
                table.ForeignKey(
                    name: "FK_CustomerNotes_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Hotels, optionally tied to a corporate customer. The link is nullable and restricts: a
        // hotel may have no customer, but a customer with hotels cannot be deleted. StarRating is
        // a plain int with no range check. Hotel has no soft-delete filter in the context.
        migrationBuilder.CreateTable(
            name: "Hotels",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                NameEn = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                City = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                District = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                Address = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: true),
                ContactPerson = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: true),
                Phone = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                Email = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                StarRating = table.Column<int>(type: "int", nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Hotels", x => x.Id);
                table.ForeignKey(
                    name: "FK_Hotels_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Invoices. DraftReference is required while InvoiceNumber is nullable, so an invoice row
        // can exist without a number. The customer's names, VAT and CR numbers and address are
        // stored as columns of the invoice itself. All amounts from SubtotalAmount to BalanceDue
        // are decimal(18,2). ConcurrencyStamp serves the context's optimistic check: of two saves
        // made from the same loaded state, the second matches zero rows and fails.
        migrationBuilder.CreateTable(
            name: "Invoices",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                DraftReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                InvoiceNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Uuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CompanyId = table.Column<int>(type: "int", nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                BillingPeriodId = table.Column<int>(type: "int", nullable: true),
                PeriodStart = table.Column<DateOnly>(type: "date", nullable: false),
                PeriodEnd = table.Column<DateOnly>(type: "date", nullable: false),
                InvoiceDate = table.Column<DateOnly>(type: "date", nullable: false),
                DueDate = table.Column<DateOnly>(type: "date", nullable: true),
                PaymentTermsDays = table.Column<int>(type: "int", nullable: false),
                CurrencyCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                PricingMode = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CustomerNameEn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CustomerNameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CustomerVatNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CustomerCrNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CustomerAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                SubtotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                GrandTotal = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                PreviousBalance = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                AmountPaid = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                CreditedAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DebitedAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                BalanceDue = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                ZatcaInvoiceType = table.Column<int>(type: "int", nullable: false),
                SubmittedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                SubmittedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ApprovedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ApprovedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                IssuedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IssuedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancelledBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancellationReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                RejectionReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ZatcaStatus = table.Column<int>(type: "int", nullable: false),
                ZatcaStatusMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                EmailedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Invoices", x => x.Id);
                // No onDelete is given, so the key is created with NO ACTION, and the database
                // refuses to delete a billing period that invoices still reference. The column is
                // nullable. EF's default for such optional links sets the key of tracked
                // dependents to null before it deletes the principal.
                table.ForeignKey(
                    name: "FK_Invoices_BillingPeriods_BillingPeriodId",
                    column: x => x.BillingPeriodId,
                    principalTable: "BillingPeriods",
                    principalColumn: "Id");
                // Restrict, since Company is a restricted principal in the context: a company
                // cannot be deleted while any invoice references it.
                table.ForeignKey(
                    name: "FK_Invoices_Companies_CompanyId",
                    column: x => x.CompanyId,
                    principalTable: "Companies",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Restrict as well. Payments also restricts on the customer, so the customer is
                // not the root of two cascade paths into InvoicePayments. SQL Server would refuse
                // two such paths when creating the keys.
                table.ForeignKey(
                    name: "FK_Invoices_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Received payments with a required ReceiptNumber and a ConcurrencyStamp for the context's
        // optimistic check. Amount and AllocatedAmount are both decimal(18,2). InvoicePayments
        // rows refer to a payment through PaymentId.
        migrationBuilder.CreateTable(
            name: "Payments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ReceiptNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                PaymentDate = table.Column<DateOnly>(type: "date", nullable: false),
                Method = table.Column<int>(type: "int", nullable: false),
                Amount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                AllocatedAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                Reference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                BankName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Payments", x => x.Id);
                // Restrict for the same reason as on Invoices. Allocations are reached from both
                // payments and invoices, and only a restricting customer key keeps a single
                // cascade path into each allocation.
                table.ForeignKey(
                    name: "FK_Payments_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Role-permission links. They carry the unique (RoleId, PermissionId) index and the
        // ApplicationRole link that OnModelCreating adds. RoleId is nvarchar(450) to match the
        // Identity role key.
        migrationBuilder.CreateTable(
            name: "RolePermissions",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                PermissionId = table.Column<int>(type: "int", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_RolePermissions", x => x.Id);
                // Deleting a role deletes its permission links.
                table.ForeignKey(
                    name: "FK_RolePermissions_AspNetRoles_RoleId",
                    column: x => x.RoleId,
                    principalTable: "AspNetRoles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a permission deletes its links too. The two cascades start at different
                // tables and meet only here, which SQL Server allows.
                table.ForeignKey(
                    name: "FK_RolePermissions_Permissions_PermissionId",
                    column: x => x.PermissionId,
                    principalTable: "Permissions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Business divisions, hidden by the context's soft-delete filter. Code is an int and
        // unique, soft-deleted rows included. Prefix holds at most five characters. Each division
        // needs a default tax configuration.
        migrationBuilder.CreateTable(
            name: "BusinessDivisions",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Code = table.Column<int>(type: "int", nullable: false),
                NameEn = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                NameAr = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                Prefix = table.Column<string>(type: "nvarchar(5)", maxLength: 5, nullable: false),
                DefaultTaxConfigurationId = table.Column<int>(type: "int", nullable: false),
                SortOrder = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_BusinessDivisions", x => x.Id);
                // Restrict: TaxConfiguration is a restricted principal, so a tax code that is any
                // division's default cannot be deleted. TaxConfigurations is soft-delete filtered,
                // so a soft-deleted code can still be the default of a division.
                table.ForeignKey(
                    name: "FK_BusinessDivisions_TaxConfigurations_DefaultTaxConfigurationId",
                    column: x => x.DefaultTaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Vehicles, hidden by the context's soft-delete filter. The three rate overrides are
        // nullable, unlike the category rates, and no check constraint covers them. PlateNumber is
        // unique, soft-deleted rows included. Chauffeur assignments, service assignments, hotel
        // transfers and rental bookings all point here with restricting keys.
        migrationBuilder.CreateTable(
            name: "Vehicles",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                PlateNumber = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                PlateNumberAr = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: true),
                RegistrationNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Make = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                Model = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                Year = table.Column<int>(type: "int", nullable: false),
                VehicleCategoryId = table.Column<int>(type: "int", nullable: false),
                Color = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                RegistrationExpiry = table.Column<DateOnly>(type: "date", nullable: false),
                DailyRateOverride = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: true),
                WeeklyRateOverride = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: true),
                MonthlyRateOverride = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: true),
                CurrentOdometerKm = table.Column<int>(type: "int", nullable: false),
                IsChauffeurFleet = table.Column<bool>(type: "bit", nullable: false),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Vehicles", x => x.Id);
                // VehicleCategory is not in the context's restricted set, and the loop in
                // OnModelCreating changes only those principals, so this Restrict comes from the
                // entity configuration.
                table.ForeignKey(
                    name: "FK_Vehicles_VehicleCategories_VehicleCategoryId",
                    column: x => x.VehicleCategoryId,
                    principalTable: "VehicleCategories",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // ZATCA submissions of a record. Kind, Environment and ResultStatus are ints, and
        // HttpStatusCode is nullable. The request, response, validation result, errors and
        // warnings are stored as text. ZatcaCertificateId is a plain nullable int without a
        // foreign key.
        migrationBuilder.CreateTable(
            name: "ZatcaSubmissions",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ZatcaInvoiceId = table.Column<int>(type: "int", nullable: false),
                ZatcaCertificateId = table.Column<int>(type: "int", nullable: true),
                Kind = table.Column<int>(type: "int", nullable: false),
                Environment = table.Column<int>(type: "int", nullable: false),
                SubmittedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                RequestHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                HttpStatusCode = table.Column<int>(type: "int", nullable: true),
                ResultStatus = table.Column<int>(type: "int", nullable: false),
                RequestJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ResponseJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ValidationResult = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ErrorsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                WarningsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ZatcaSubmissions", x => x.Id);
                // Cascade: deleting a ZATCA record removes its submissions, and through
                // ZatcaResponses' own cascade their responses too.
                table.ForeignKey(
                    name: "FK_ZatcaSubmissions_ZatcaInvoices_ZatcaInvoiceId",
                    column: x => x.ZatcaInvoiceId,
                    principalTable: "ZatcaInvoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Credit notes against an invoice. NoteNumber, DraftReference and IssuedBy are required,
        // while IssuedAt is nullable. CorporateCustomerId has no foreign key. Uuid and
        // ConcurrencyStamp are separate uniqueidentifiers. The context's save logic leaves Uuid
        // alone and replaces ConcurrencyStamp on each modified save of a concurrency-aware entity.
        migrationBuilder.CreateTable(
            name: "CreditNotes",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                NoteNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DraftReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                InvoiceId = table.Column<int>(type: "int", nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                NoteDate = table.Column<DateOnly>(type: "date", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                IssuedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                IssuedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ZatcaStatus = table.Column<int>(type: "int", nullable: false),
                Uuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CreditNotes", x => x.Id);
                // Cascade from the invoice. Invoice is not among the context's restricted
                // principals, so deleting an invoice takes its credit notes and, through their own
                // cascade, the note lines. ZatcaInvoices rows for those notes are not tied by a
                // key and remain.
                table.ForeignKey(
                    name: "FK_CreditNotes_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Debit notes, with the same columns as CreditNotes.
        migrationBuilder.CreateTable(
            name: "DebitNotes",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                NoteNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DraftReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                InvoiceId = table.Column<int>(type: "int", nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                NoteDate = table.Column<DateOnly>(type: "date", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                IssuedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                IssuedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ZatcaStatus = table.Column<int>(type: "int", nullable: false),
                Uuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                ConcurrencyStamp = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_DebitNotes", x => x.Id);
                // The same cascade as credit notes: deleting an invoice removes its debit notes
                // and their lines.
                table.ForeignKey(
                    name: "FK_DebitNotes_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Invoice lines. ServiceTransactionId, ServiceTransactionLineId and BusinessDivisionId
        // have no foreign keys. The division code and names, booking reference, transaction number
        // and service date are the line's own columns, so they keep the values written even if
        // source rows change. Quantity is decimal(18,3), VatRate decimal(9,4) and the amounts
        // decimal(18,2), matching the context's name-based precision rule.
        migrationBuilder.CreateTable(
            name: "InvoiceLines",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                InvoiceId = table.Column<int>(type: "int", nullable: false),
                LineNumber = table.Column<int>(type: "int", nullable: false),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: false),
                ServiceTransactionLineId = table.Column<int>(type: "int", nullable: false),
                BusinessDivisionId = table.Column<int>(type: "int", nullable: false),
                DivisionCode = table.Column<int>(type: "int", nullable: false),
                DivisionName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DivisionNameAr = table.Column<string>(type: "nvarchar(max)", nullable: false),
                BookingReference = table.Column<string>(type: "nvarchar(max)", nullable: false),
                TransactionNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ServiceDate = table.Column<DateOnly>(type: "date", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                GrossAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                ExemptionReasonCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ExemptionReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                LineTotal = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_InvoiceLines", x => x.Id);
                // A line belongs to its invoice and cascades with it.
                table.ForeignKey(
                    name: "FK_InvoiceLines_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // VAT totals of an invoice by tax category and rate, with the exemption code and reason
        // and the taxable and VAT amounts. The rows cascade with their invoice.
        migrationBuilder.CreateTable(
            name: "InvoiceTaxBreakdowns",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                InvoiceId = table.Column<int>(type: "int", nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                ExemptionReasonCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ExemptionReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_InvoiceTaxBreakdowns", x => x.Id);
                table.ForeignKey(
                    name: "FK_InvoiceTaxBreakdowns_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Allocations of a payment to an invoice, each with an allocated Amount and an AllocatedAt
        // time.
        migrationBuilder.CreateTable(
            name: "InvoicePayments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                PaymentId = table.Column<int>(type: "int", nullable: false),
                InvoiceId = table.Column<int>(type: "int", nullable: false),
                Amount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                AllocatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_InvoicePayments", x => x.Id);
                // Cascade from the invoice.
                table.ForeignKey(
                    name: "FK_InvoicePayments_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // Cascade from the payment as well, so two cascades end here: one from Invoices
                // and one from Payments. SQL Server accepts them because they start at different
                // tables. It would refuse them if CorporateCustomers also cascaded into both,
                // which is why the customer links on Invoices and Payments restrict.
                table.ForeignKey(
                    name: "FK_InvoicePayments_Payments_PaymentId",
                    column: x => x.PaymentId,
                    principalTable: "Payments",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Service transactions. SourceType and SourceId are unique together, so each source has at
        // most one transaction, and TransactionNumber is unique with up to 30 characters.
        // ServiceDate is datetime2 here, while invoice lines store a date. Quantity has three
        // decimals, VatRate four and may be null, and the amounts two. InvoiceId and
        // InvoiceReference are nullable.
        migrationBuilder.CreateTable(
            name: "ServiceTransactions",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                TransactionNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                BusinessDivisionId = table.Column<int>(type: "int", nullable: false),
                ServiceType = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                SourceType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                SourceId = table.Column<int>(type: "int", nullable: false),
                BookingReference = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                ServiceDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: true),
                GrossAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                BillingStatus = table.Column<int>(type: "int", nullable: false),
                InvoiceId = table.Column<int>(type: "int", nullable: true),
                InvoiceReference = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: true),
                NonBillableReason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ServiceTransactions", x => x.Id);
                // Taxable, tax and total amounts may be zero but not negative. A 0.00 transaction
                // passes, while a total of -50.00 is rejected on save. GrossAmount and
                // DiscountAmount are outside this check.
                table.CheckConstraint("CK_ServiceTransactions_Amounts", "[TaxableAmount] >= 0 AND [TaxAmount] >= 0 AND [TotalAmount] >= 0");
                // VatRate is null or a fraction from 0 to 1 inclusive. 0.1500 and 0 pass, but a
                // rate written as the percentage 15 is rejected.
                table.CheckConstraint("CK_ServiceTransactions_VatRate", "[VatRate] IS NULL OR ([VatRate] >= 0 AND [VatRate] <= 1)");
                // Restrict: BusinessDivision is one of the context's restricted principals.
                table.ForeignKey(
                    name: "FK_ServiceTransactions_BusinessDivisions_BusinessDivisionId",
                    column: x => x.BusinessDivisionId,
                    principalTable: "BusinessDivisions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_ServiceTransactions_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Restrict: an invoice cannot be deleted while service transactions point at it,
                // even though the invoice's own lines and notes cascade.
                table.ForeignKey(
                    name: "FK_ServiceTransactions_Invoices_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Invoices",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Driver and vehicle assignments for a division's booking, named by SourceType and
        // SourceId. DriverId and VehicleId are both nullable, so a row can name a driver only, a
        // vehicle only, or neither. IsActive decides whether a row enters the filtered driver and
        // vehicle indexes below.
        migrationBuilder.CreateTable(
            name: "ServiceAssignments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                BusinessDivisionId = table.Column<int>(type: "int", nullable: false),
                SourceType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                SourceId = table.Column<int>(type: "int", nullable: false),
                BookingReference = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                DriverId = table.Column<int>(type: "int", nullable: true),
                VehicleId = table.Column<int>(type: "int", nullable: true),
                StartAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                EndAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ServiceAssignments", x => x.Id);
                // The window must have a positive length, so an EndAt equal to StartAt is
                // rejected.
                table.CheckConstraint("CK_ServiceAssignments_Window", "[EndAt] > [StartAt]");
                table.ForeignKey(
                    name: "FK_ServiceAssignments_BusinessDivisions_BusinessDivisionId",
                    column: x => x.BusinessDivisionId,
                    principalTable: "BusinessDivisions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Restrict: a driver cannot be deleted while an assignment names it. The vehicle
                // key below does the same for vehicles.
                table.ForeignKey(
                    name: "FK_ServiceAssignments_Drivers_DriverId",
                    column: x => x.DriverId,
                    principalTable: "Drivers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_ServiceAssignments_Vehicles_VehicleId",
                    column: x => x.VehicleId,
                    principalTable: "Vehicles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // The reply to one submission. The unique index on ZatcaSubmissionId makes the link
        // one-to-one, matching OnModelCreating's HasOne/WithOne with ZatcaSubmissionId as the key.
        // ClearedXml and RawResponse are nvarchar(max).
        migrationBuilder.CreateTable(
            name: "ZatcaResponses",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ZatcaSubmissionId = table.Column<int>(type: "int", nullable: false),
                ReceivedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ValidationStatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                WarningsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ErrorsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ClearedXml = table.Column<string>(type: "nvarchar(max)", nullable: true),
                RawResponse = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ZatcaResponses", x => x.Id);
                table.ForeignKey(
                    name: "FK_ZatcaResponses_ZatcaSubmissions_ZatcaSubmissionId",
                    column: x => x.ZatcaSubmissionId,
                    principalTable: "ZatcaSubmissions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Credit note lines. The table name is the singular CreditNoteLine because the context has
        // no DbSet for this entity. Quantity takes three decimals, VatRate four and the amounts
        // two.
        migrationBuilder.CreateTable(
            name: "CreditNoteLine",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                CreditNoteId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                LineNumber = table.Column<int>(type: "int", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                LineTotal = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_CreditNoteLine", x => x.Id);
                // Lines cascade with their credit note.
                table.ForeignKey(
                    name: "FK_CreditNoteLine_CreditNotes_CreditNoteId",
                    column: x => x.CreditNoteId,
                    principalTable: "CreditNotes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Debit note lines, shaped like CreditNoteLine and cascading with their debit note.
        migrationBuilder.CreateTable(
            name: "DebitNoteLine",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                DebitNoteId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                LineNumber = table.Column<int>(type: "int", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                VatAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                LineTotal = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_DebitNoteLine", x => x.Id);
                table.ForeignKey(
                    name: "FK_DebitNoteLine_DebitNotes_DebitNoteId",
                    column: x => x.DebitNoteId,
                    principalTable: "DebitNotes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Chauffeur bookings. The shared booking columns (BookingNumber, CorporateCustomerId,
        // Status, CustomerReference, Notes, CancellationReason, CompletedAt, CancelledAt,
        // ServiceTransactionId, IsDemoData) take the same form in the hotel, rental and travel
        // booking tables. DurationHours is decimal(9,2), not the context's (18,2) fallback, so it
        // was configured explicitly. Rate follows the fallback.
        migrationBuilder.CreateTable(
            name: "ChauffeurBookings",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                PassengerName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                PassengerMobile = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                PassengerCount = table.Column<int>(type: "int", nullable: false),
                PickupLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                DropoffLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                PickupAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                DurationHours = table.Column<decimal>(type: "decimal(9,2)", precision: 9, scale: 2, nullable: false),
                ServiceBasis = table.Column<int>(type: "int", nullable: false),
                Rate = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                BookingNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CustomerReference = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                Notes = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                CancellationReason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ChauffeurBookings", x => x.Id);
                // Restrict, as on every required link to CorporateCustomers.
                table.ForeignKey(
                    name: "FK_ChauffeurBookings_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // ServiceTransactionId is nullable and restricts, so a booking may have no
                // transaction, and a transaction that a booking points at cannot be deleted.
                table.ForeignKey(
                    name: "FK_ChauffeurBookings_ServiceTransactions_ServiceTransactionId",
                    column: x => x.ServiceTransactionId,
                    principalTable: "ServiceTransactions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Hotel bookings: the hotel and an optional ConfirmationNumber, followed by the shared
        // booking columns.
        migrationBuilder.CreateTable(
            name: "HotelBookings",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                HotelId = table.Column<int>(type: "int", nullable: false),
                ConfirmationNumber = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                BookingNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CustomerReference = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                Notes = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                CancellationReason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_HotelBookings", x => x.Id);
                table.ForeignKey(
                    name: "FK_HotelBookings_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Restrict: a hotel with bookings cannot be deleted.
                table.ForeignKey(
                    name: "FK_HotelBookings_Hotels_HotelId",
                    column: x => x.HotelId,
                    principalTable: "Hotels",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_HotelBookings_ServiceTransactions_ServiceTransactionId",
                    column: x => x.ServiceTransactionId,
                    principalTable: "ServiceTransactions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Rental bookings: one vehicle over a StartAt to EndAt window, with RateType, RateAmount,
        // DurationDays and BillableUnits, followed by the shared booking columns.
        migrationBuilder.CreateTable(
            name: "RentalBookings",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                VehicleId = table.Column<int>(type: "int", nullable: false),
                StartAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                EndAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                RateType = table.Column<int>(type: "int", nullable: false),
                RateAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DurationDays = table.Column<int>(type: "int", nullable: false),
                BillableUnits = table.Column<int>(type: "int", nullable: false),
                PickupLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                DropoffLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                BookingNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CustomerReference = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                Notes = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                CancellationReason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_RentalBookings", x => x.Id);
                // EndAt must come after StartAt, so a booking that starts and ends at the same
                // instant is rejected on save.
                table.CheckConstraint("CK_RentalBookings_Dates", "[EndAt] > [StartAt]");
                table.ForeignKey(
                    name: "FK_RentalBookings_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_RentalBookings_ServiceTransactions_ServiceTransactionId",
                    column: x => x.ServiceTransactionId,
                    principalTable: "ServiceTransactions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Restrict: a vehicle with rental bookings cannot be deleted.
                table.ForeignKey(
                    name: "FK_RentalBookings_Vehicles_VehicleId",
                    column: x => x.VehicleId,
                    principalTable: "Vehicles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Service transaction lines. Each line has its own TaxCategory, VatRate, an optional
        // exemption code of up to 20 characters and reason, and an optional TaxConfigurationId.
        // Each also has its own taxable, tax and total amounts.
        migrationBuilder.CreateTable(
            name: "ServiceTransactionLines",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: false),
                LineNumber = table.Column<int>(type: "int", nullable: false),
                ChargeType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                GrossAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxCategory = table.Column<int>(type: "int", nullable: false),
                VatRate = table.Column<decimal>(type: "decimal(9,4)", precision: 9, scale: 4, nullable: false),
                ExemptionReasonCode = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                ExemptionReason = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: true),
                TaxConfigurationId = table.Column<int>(type: "int", nullable: true),
                TaxableAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TotalAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ServiceTransactionLines", x => x.Id);
                // Quantity must be strictly positive. 0.500 passes, while 0 and negative values
                // are rejected, so a line here can never carry a negative quantity.
                table.CheckConstraint("CK_ServiceTransactionLines_Quantity", "[Quantity] > 0");
                // Cascade, although ServiceTransaction is one of the context's restricted
                // principals. OnModelCreating rewrites only cascades left at convention, so this
                // one was configured explicitly, and the lines go with their transaction.
                table.ForeignKey(
                    name: "FK_ServiceTransactionLines_ServiceTransactions_ServiceTransactionId",
                    column: x => x.ServiceTransactionId,
                    principalTable: "ServiceTransactions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // Restrict: a tax configuration used by a line cannot be deleted.
                table.ForeignKey(
                    name: "FK_ServiceTransactionLines_TaxConfigurations_TaxConfigurationId",
                    column: x => x.TaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Travel bookings: a PNR of up to eight characters, trip type, ticketing time, and refund
        // status, amount and reference, followed by the shared booking columns. The PNR index
        // below is not unique, so two bookings may share a PNR.
        migrationBuilder.CreateTable(
            name: "TravelBookings",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Pnr = table.Column<string>(type: "nvarchar(8)", maxLength: 8, nullable: false),
                TripType = table.Column<int>(type: "int", nullable: false),
                TicketedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                RefundStatus = table.Column<int>(type: "int", nullable: false),
                RefundAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                RefundReference = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                BookingNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                CorporateCustomerId = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                CustomerReference = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                Notes = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                CancellationReason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ServiceTransactionId = table.Column<int>(type: "int", nullable: true),
                IsDemoData = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TravelBookings", x => x.Id);
                table.ForeignKey(
                    name: "FK_TravelBookings_CorporateCustomers_CorporateCustomerId",
                    column: x => x.CorporateCustomerId,
                    principalTable: "CorporateCustomers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_TravelBookings_ServiceTransactions_ServiceTransactionId",
                    column: x => x.ServiceTransactionId,
                    principalTable: "ServiceTransactions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // The driver and vehicle serving a chauffeur booking, with an IsActive flag. Both ids are
        // required here, unlike in ServiceAssignments.
        migrationBuilder.CreateTable(
            name: "ChauffeurAssignments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ChauffeurBookingId = table.Column<int>(type: "int", nullable: false),
                DriverId = table.Column<int>(type: "int", nullable: false),
                VehicleId = table.Column<int>(type: "int", nullable: false),
                AssignedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                IsActive = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ChauffeurAssignments", x => x.Id);
                // Cascade: assignments go with their booking.
                table.ForeignKey(
                    name: "FK_ChauffeurAssignments_ChauffeurBookings_ChauffeurBookingId",
                    column: x => x.ChauffeurBookingId,
                    principalTable: "ChauffeurBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // The driver and vehicle keys restrict, so neither can be deleted while an
                // assignment names it.
                table.ForeignKey(
                    name: "FK_ChauffeurAssignments_Drivers_DriverId",
                    column: x => x.DriverId,
                    principalTable: "Drivers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_ChauffeurAssignments_Vehicles_VehicleId",
                    column: x => x.VehicleId,
                    principalTable: "Vehicles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Extra charges on a chauffeur booking. ChargeType, Description, Quantity, UnitPrice,
        // DiscountAmount and the optional TaxConfigurationId recur in the rental, travel and hotel
        // charge tables.
        migrationBuilder.CreateTable(
            name: "ChauffeurCharges",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                ChauffeurBookingId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                ChargeType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxConfigurationId = table.Column<int>(type: "int", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ChauffeurCharges", x => x.Id);
                // DiscountAmount may be zero but not negative.
                table.CheckConstraint("CK_ChauffeurCharges_Discount", "[DiscountAmount] >= 0");
                // Quantity must be above zero; 0.250 passes and 0 fails.
                table.CheckConstraint("CK_ChauffeurCharges_Quantity", "[Quantity] > 0");
                // UnitPrice may be zero, so a line with UnitPrice 0.00 is accepted as a free
                // charge, but it may not be negative. The rental, travel and hotel charge tables
                // carry the same three checks.
                table.CheckConstraint("CK_ChauffeurCharges_UnitPrice", "[UnitPrice] >= 0");
                table.ForeignKey(
                    name: "FK_ChauffeurCharges_ChauffeurBookings_ChauffeurBookingId",
                    column: x => x.ChauffeurBookingId,
                    principalTable: "ChauffeurBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_ChauffeurCharges_TaxConfigurations_TaxConfigurationId",
                    column: x => x.TaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Guests of a hotel booking, each with a name and an optional mobile, room and reference
        // number.
        migrationBuilder.CreateTable(
            name: "HotelGuests",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                HotelBookingId = table.Column<int>(type: "int", nullable: false),
                FullName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                Mobile = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                RoomNumber = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                ReferenceNumber = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_HotelGuests", x => x.Id);
                // Cascade: guests go with their booking.
                table.ForeignKey(
                    name: "FK_HotelGuests_HotelBookings_HotelBookingId",
                    column: x => x.HotelBookingId,
                    principalTable: "HotelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The agreement of a rental booking. The unique RentalBookingId index allows at most one
        // per booking, and AgreementNumber is unique too. OdometerIn and FuelLevelInPercent are
        // nullable while the out values are required. The out values must therefore exist when the
        // row is first saved, and the in values may be added later. The fuel levels are plain ints
        // with no range check.
        migrationBuilder.CreateTable(
            name: "RentalAgreements",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                RentalBookingId = table.Column<int>(type: "int", nullable: false),
                AgreementNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                SignedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                OdometerOut = table.Column<int>(type: "int", nullable: false),
                OdometerIn = table.Column<int>(type: "int", nullable: true),
                FuelLevelOutPercent = table.Column<int>(type: "int", nullable: false),
                FuelLevelInPercent = table.Column<int>(type: "int", nullable: true),
                Terms = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_RentalAgreements", x => x.Id);
                // Cascade: the agreement goes with its booking.
                table.ForeignKey(
                    name: "FK_RentalAgreements_RentalBookings_RentalBookingId",
                    column: x => x.RentalBookingId,
                    principalTable: "RentalBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Extra charges on a rental booking, with the same columns and checks as the chauffeur
        // charges.
        migrationBuilder.CreateTable(
            name: "RentalBookingCharges",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                RentalBookingId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                ChargeType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxConfigurationId = table.Column<int>(type: "int", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_RentalBookingCharges", x => x.Id);
                table.CheckConstraint("CK_RentalBookingCharges_Discount", "[DiscountAmount] >= 0");
                table.CheckConstraint("CK_RentalBookingCharges_Quantity", "[Quantity] > 0");
                table.CheckConstraint("CK_RentalBookingCharges_UnitPrice", "[UnitPrice] >= 0");
                table.ForeignKey(
                    name: "FK_RentalBookingCharges_RentalBookings_RentalBookingId",
                    column: x => x.RentalBookingId,
                    principalTable: "RentalBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_RentalBookingCharges_TaxConfigurations_TaxConfigurationId",
                    column: x => x.TaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Flight segments of a travel booking, ordered by SequenceNumber. Airports are
        // three-character codes, FlightNumber has up to ten characters and CabinClass is an int.
        migrationBuilder.CreateTable(
            name: "FlightSegments",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                TravelBookingId = table.Column<int>(type: "int", nullable: false),
                SequenceNumber = table.Column<int>(type: "int", nullable: false),
                AirlineId = table.Column<int>(type: "int", nullable: false),
                FlightNumber = table.Column<string>(type: "nvarchar(10)", maxLength: 10, nullable: false),
                OriginAirport = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false),
                DestinationAirport = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false),
                DepartureAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ArrivalAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CabinClass = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_FlightSegments", x => x.Id);
                // Arrival must come after departure. Both are datetime2 without an offset, so the
                // check compares the stored values as they are, whatever zone they were written
                // in.
                table.CheckConstraint("CK_FlightSegments_Times", "[ArrivalAt] > [DepartureAt]");
                // Restrict: an airline used by a segment cannot be deleted.
                table.ForeignKey(
                    name: "FK_FlightSegments_Airlines_AirlineId",
                    column: x => x.AirlineId,
                    principalTable: "Airlines",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Cascade: segments go with their travel booking.
                table.ForeignKey(
                    name: "FK_FlightSegments_TravelBookings_TravelBookingId",
                    column: x => x.TravelBookingId,
                    principalTable: "TravelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Extra charges on a travel booking, with the same columns and checks as the other charge
        // tables.
        migrationBuilder.CreateTable(
            name: "TravelCharges",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                TravelBookingId = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                ChargeType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxConfigurationId = table.Column<int>(type: "int", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TravelCharges", x => x.Id);
                table.CheckConstraint("CK_TravelCharges_Discount", "[DiscountAmount] >= 0");
                table.CheckConstraint("CK_TravelCharges_Quantity", "[Quantity] > 0");
                table.CheckConstraint("CK_TravelCharges_UnitPrice", "[UnitPrice] >= 0");
                table.ForeignKey(
                    name: "FK_TravelCharges_TaxConfigurations_TaxConfigurationId",
                    column: x => x.TaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_TravelCharges_TravelBookings_TravelBookingId",
                    column: x => x.TravelBookingId,
                    principalTable: "TravelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Passengers of a travel booking. PassportNumber is nvarchar(500) and nullable because it
        // holds the ciphertext from the context's value converter. The encryptor runs on the way
        // in and the decryptor on the way out. A null passport number stays null instead of being
        // encrypted.
        migrationBuilder.CreateTable(
            name: "TravelPassengers",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                TravelBookingId = table.Column<int>(type: "int", nullable: false),
                FullName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                PassportNumber = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                PassportExpiry = table.Column<DateOnly>(type: "date", nullable: true),
                Nationality = table.Column<string>(type: "nvarchar(2)", maxLength: 2, nullable: true),
                TicketNumber = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                Mobile = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TravelPassengers", x => x.Id);
                table.ForeignKey(
                    name: "FK_TravelPassengers_TravelBookings_TravelBookingId",
                    column: x => x.TravelBookingId,
                    principalTable: "TravelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Transfers of a hotel booking, with an optional guest, driver and vehicle. Price is
        // decimal(18,2), Status an int and FlightNumber at most ten characters.
        migrationBuilder.CreateTable(
            name: "HotelTransfers",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                HotelBookingId = table.Column<int>(type: "int", nullable: false),
                TransferType = table.Column<int>(type: "int", nullable: false),
                PickupLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                DropoffLocation = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                ScheduledAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                FlightNumber = table.Column<string>(type: "nvarchar(10)", maxLength: 10, nullable: true),
                Price = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                HotelGuestId = table.Column<int>(type: "int", nullable: true),
                DriverId = table.Column<int>(type: "int", nullable: true),
                VehicleId = table.Column<int>(type: "int", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_HotelTransfers", x => x.Id);
                // Restrict on the driver, and on the vehicle below, so neither can be deleted
                // while a transfer names it.
                table.ForeignKey(
                    name: "FK_HotelTransfers_Drivers_DriverId",
                    column: x => x.DriverId,
                    principalTable: "Drivers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Cascade: transfers go with their hotel booking.
                table.ForeignKey(
                    name: "FK_HotelTransfers_HotelBookings_HotelBookingId",
                    column: x => x.HotelBookingId,
                    principalTable: "HotelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // No onDelete, so NO ACTION. A cascade here would give SQL Server two cascade
                // paths from HotelBookings into this table, one direct and one through
                // HotelGuests, and it refuses that when creating the key. A guest still named by a
                // transfer therefore cannot be deleted on its own.
                table.ForeignKey(
                    name: "FK_HotelTransfers_HotelGuests_HotelGuestId",
                    column: x => x.HotelGuestId,
                    principalTable: "HotelGuests",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_HotelTransfers_Vehicles_VehicleId",
                    column: x => x.VehicleId,
                    principalTable: "Vehicles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Extra charges on a hotel booking, optionally tied to one of its transfers through
        // HotelTransferId.
        migrationBuilder.CreateTable(
            name: "HotelChauffeurCharges",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                HotelBookingId = table.Column<int>(type: "int", nullable: false),
                HotelTransferId = table.Column<int>(type: "int", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                ChargeType = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                Description = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,3)", precision: 18, scale: 3, nullable: false),
                UnitPrice = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                DiscountAmount = table.Column<decimal>(type: "decimal(18,2)", precision: 18, scale: 2, nullable: false),
                TaxConfigurationId = table.Column<int>(type: "int", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_HotelChauffeurCharges", x => x.Id);
                // The discount, quantity and unit price checks of the other charge tables,
                // repeated here.
                table.CheckConstraint("CK_HotelChauffeurCharges_Discount", "[DiscountAmount] >= 0");
                table.CheckConstraint("CK_HotelChauffeurCharges_Quantity", "[Quantity] > 0");
                table.CheckConstraint("CK_HotelChauffeurCharges_UnitPrice", "[UnitPrice] >= 0");
                table.ForeignKey(
                    name: "FK_HotelChauffeurCharges_HotelBookings_HotelBookingId",
                    column: x => x.HotelBookingId,
                    principalTable: "HotelBookings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // NO ACTION, for the same reason as HotelTransfers.HotelGuestId. HotelBookings
                // already cascades both into this table and into HotelTransfers, so a cascade from
                // transfers would open a second path. A transfer with charges cannot be deleted on
                // its own.
                table.ForeignKey(
                    name: "FK_HotelChauffeurCharges_HotelTransfers_HotelTransferId",
                    column: x => x.HotelTransferId,
                    principalTable: "HotelTransfers",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_HotelChauffeurCharges_TaxConfigurations_TaxConfigurationId",
                    column: x => x.TaxConfigurationId,
                    principalTable: "TaxConfigurations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // The indexes follow, now that every table exists. This one makes each IATA code unique.
        migrationBuilder.CreateIndex(
            name: "IX_Airlines_IataCode",
            table: "Airlines",
            column: "IataCode",
            unique: true);

        // Unique setting key: a second row with the same Key fails on insert.
        migrationBuilder.CreateIndex(
            name: "IX_ApplicationSettings_Key",
            table: "ApplicationSettings",
            column: "Key",
            unique: true);

        // Lookup index on RoleId for the role-claims key.
        migrationBuilder.CreateIndex(
            name: "IX_AspNetRoleClaims_RoleId",
            table: "AspNetRoleClaims",
            column: "RoleId");

        // Unique only among rows whose NormalizedName is not null. Any number of roles with a null
        // normalized name can coexist, while two roles with the same normalized name collide.
        migrationBuilder.CreateIndex(
            name: "RoleNameIndex",
            table: "AspNetRoles",
            column: "NormalizedName",
            unique: true,
            filter: "[NormalizedName] IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_AspNetUserClaims_UserId",
            table: "AspNetUserClaims",
            column: "UserId");

        migrationBuilder.CreateIndex(
            name: "IX_AspNetUserLogins_UserId",
            table: "AspNetUserLogins",
            column: "UserId");

        migrationBuilder.CreateIndex(
            name: "IX_AspNetUserRoles_RoleId",
            table: "AspNetUserRoles",
            column: "RoleId");

        // Not unique, so the database allows two accounts with the same normalized email.
        migrationBuilder.CreateIndex(
            name: "EmailIndex",
            table: "AspNetUsers",
            column: "NormalizedEmail");

        // Unique normalized user name among non-null values, filtered like RoleNameIndex.
        migrationBuilder.CreateIndex(
            name: "UserNameIndex",
            table: "AspNetUsers",
            column: "NormalizedUserName",
            unique: true,
            filter: "[NormalizedUserName] IS NOT NULL");

        // Unique start and end pair. Two periods with identical bounds collide. Overlapping
        // periods with different bounds, such as the 1st to the 31st and the 15th to the 14th of
        // the next month, are both accepted.
        migrationBuilder.CreateIndex(
            name: "IX_BillingPeriods_StartDate_EndDate",
            table: "BillingPeriods",
            columns: new[] { "StartDate", "EndDate" },
            unique: true);

        // Unique division code, soft-deleted rows included.
        migrationBuilder.CreateIndex(
            name: "IX_BusinessDivisions_Code",
            table: "BusinessDivisions",
            column: "Code",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_BusinessDivisions_DefaultTaxConfigurationId",
            table: "BusinessDivisions",
            column: "DefaultTaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurAssignments_ChauffeurBookingId",
            table: "ChauffeurAssignments",
            column: "ChauffeurBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurAssignments_DriverId",
            table: "ChauffeurAssignments",
            column: "DriverId");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurAssignments_VehicleId",
            table: "ChauffeurAssignments",
            column: "VehicleId");

        // Booking numbers are unique within this table. The hotel, rental and travel tables have
        // their own unique indexes.
        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurBookings_BookingNumber",
            table: "ChauffeurBookings",
            column: "BookingNumber",
            unique: true);

        // Customer and status index. Its leading CorporateCustomerId also serves the customer key,
        // so no separate index on that column is created. The hotel, rental and travel booking
        // tables get the same pair.
        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurBookings_CorporateCustomerId_Status",
            table: "ChauffeurBookings",
            columns: new[] { "CorporateCustomerId", "Status" });

        // Index on pickup time, usable for range lookups over PickupAt.
        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurBookings_PickupAt",
            table: "ChauffeurBookings",
            column: "PickupAt");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurBookings_ServiceTransactionId",
            table: "ChauffeurBookings",
            column: "ServiceTransactionId");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurCharges_ChauffeurBookingId",
            table: "ChauffeurCharges",
            column: "ChauffeurBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_ChauffeurCharges_TaxConfigurationId",
            table: "ChauffeurCharges",
            column: "TaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_CreditNoteLine_CreditNoteId",
            table: "CreditNoteLine",
            column: "CreditNoteId");

        migrationBuilder.CreateIndex(
            name: "IX_CreditNotes_InvoiceId",
            table: "CreditNotes",
            column: "InvoiceId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerActivities_CorporateCustomerId",
            table: "CustomerActivities",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerAddresses_CorporateCustomerId",
            table: "CustomerAddresses",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerContacts_CorporateCustomerId",
            table: "CustomerContacts",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerContracts_CorporateCustomerId",
            table: "CustomerContracts",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerCreditLimits_CorporateCustomerId",
            table: "CustomerCreditLimits",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerDocuments_CorporateCustomerId",
            table: "CustomerDocuments",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_CustomerNotes_CorporateCustomerId",
            table: "CustomerNotes",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_DebitNoteLine_DebitNoteId",
            table: "DebitNoteLine",
            column: "DebitNoteId");

        migrationBuilder.CreateIndex(
            name: "IX_DebitNotes_InvoiceId",
            table: "DebitNotes",
            column: "InvoiceId");

        // Unique (DocumentType, Year). When two first callers of DocumentNumberGenerator insert
        // the same type and year at once, this index makes the second INSERT fail with a
        // DbException. The generator then finds the row and retries. Without the index both
        // inserts would succeed and the counter would split over two rows.
        migrationBuilder.CreateIndex(
            name: "IX_DocumentSequences_DocumentType_Year",
            table: "DocumentSequences",
            columns: new[] { "DocumentType", "Year" },
            unique: true);

        // Unique employee code, soft-deleted drivers included.
        migrationBuilder.CreateIndex(
            name: "IX_Drivers_EmployeeCode",
            table: "Drivers",
            column: "EmployeeCode",
            unique: true);

        // Unique licence number, soft-deleted drivers included.
        migrationBuilder.CreateIndex(
            name: "IX_Drivers_LicenseNumber",
            table: "Drivers",
            column: "LicenseNumber",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_FlightSegments_AirlineId",
            table: "FlightSegments",
            column: "AirlineId");

        // Index on departure time of flight segments.
        migrationBuilder.CreateIndex(
            name: "IX_FlightSegments_DepartureAt",
            table: "FlightSegments",
            column: "DepartureAt");

        migrationBuilder.CreateIndex(
            name: "IX_FlightSegments_TravelBookingId",
            table: "FlightSegments",
            column: "TravelBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelBookings_BookingNumber",
            table: "HotelBookings",
            column: "BookingNumber",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_HotelBookings_CorporateCustomerId_Status",
            table: "HotelBookings",
            columns: new[] { "CorporateCustomerId", "Status" });

        migrationBuilder.CreateIndex(
            name: "IX_HotelBookings_HotelId",
            table: "HotelBookings",
            column: "HotelId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelBookings_ServiceTransactionId",
            table: "HotelBookings",
            column: "ServiceTransactionId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelChauffeurCharges_HotelBookingId",
            table: "HotelChauffeurCharges",
            column: "HotelBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelChauffeurCharges_HotelTransferId",
            table: "HotelChauffeurCharges",
            column: "HotelTransferId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelChauffeurCharges_TaxConfigurationId",
            table: "HotelChauffeurCharges",
            column: "TaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelGuests_HotelBookingId",
            table: "HotelGuests",
            column: "HotelBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_Hotels_CorporateCustomerId",
            table: "Hotels",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelTransfers_DriverId",
            table: "HotelTransfers",
            column: "DriverId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelTransfers_HotelBookingId",
            table: "HotelTransfers",
            column: "HotelBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelTransfers_HotelGuestId",
            table: "HotelTransfers",
            column: "HotelGuestId");

        migrationBuilder.CreateIndex(
            name: "IX_HotelTransfers_ScheduledAt",
            table: "HotelTransfers",
            column: "ScheduledAt");

        migrationBuilder.CreateIndex(
            name: "IX_HotelTransfers_VehicleId",
            table: "HotelTransfers",
            column: "VehicleId");

        migrationBuilder.CreateIndex(
            name: "IX_InvoiceLines_InvoiceId",
            table: "InvoiceLines",
            column: "InvoiceId");

        migrationBuilder.CreateIndex(
            name: "IX_InvoicePayments_InvoiceId",
            table: "InvoicePayments",
            column: "InvoiceId");

        migrationBuilder.CreateIndex(
            name: "IX_InvoicePayments_PaymentId",
            table: "InvoicePayments",
            column: "PaymentId");

        migrationBuilder.CreateIndex(
            name: "IX_Invoices_BillingPeriodId",
            table: "Invoices",
            column: "BillingPeriodId");

        migrationBuilder.CreateIndex(
            name: "IX_Invoices_CompanyId",
            table: "Invoices",
            column: "CompanyId");

        migrationBuilder.CreateIndex(
            name: "IX_Invoices_CorporateCustomerId",
            table: "Invoices",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_InvoiceTaxBreakdowns_InvoiceId",
            table: "InvoiceTaxBreakdowns",
            column: "InvoiceId");

        migrationBuilder.CreateIndex(
            name: "IX_Payments_CorporateCustomerId",
            table: "Payments",
            column: "CorporateCustomerId");

        migrationBuilder.CreateIndex(
            name: "IX_Permissions_Code",
            table: "Permissions",
            column: "Code",
            unique: true);

        // Unique agreement number.
        migrationBuilder.CreateIndex(
            name: "IX_RentalAgreements_AgreementNumber",
            table: "RentalAgreements",
            column: "AgreementNumber",
            unique: true);

        // Unique RentalBookingId: a booking has at most one agreement, and inserting a second for
        // the same booking fails.
        migrationBuilder.CreateIndex(
            name: "IX_RentalAgreements_RentalBookingId",
            table: "RentalAgreements",
            column: "RentalBookingId",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_RentalBookingCharges_RentalBookingId",
            table: "RentalBookingCharges",
            column: "RentalBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_RentalBookingCharges_TaxConfigurationId",
            table: "RentalBookingCharges",
            column: "TaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_RentalBookings_BookingNumber",
            table: "RentalBookings",
            column: "BookingNumber",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_RentalBookings_CorporateCustomerId_Status",
            table: "RentalBookings",
            columns: new[] { "CorporateCustomerId", "Status" });

        migrationBuilder.CreateIndex(
            name: "IX_RentalBookings_ServiceTransactionId",
            table: "RentalBookings",
            column: "ServiceTransactionId");

        // VehicleId, StartAt and EndAt. The leading VehicleId serves the vehicle key, and the
        // times let lookups of a vehicle's bookings in a window use the index. It is not unique
        // and checks nothing, so the database does not reject overlapping bookings of one vehicle.
        migrationBuilder.CreateIndex(
            name: "IX_RentalBookings_VehicleId_StartAt_EndAt",
            table: "RentalBookings",
            columns: new[] { "VehicleId", "StartAt", "EndAt" });

        // PermissionId gets its own index for the permission key. The unique pair below is led by
        // RoleId and serves the role key.
        migrationBuilder.CreateIndex(
            name: "IX_RolePermissions_PermissionId",
            table: "RolePermissions",
            column: "PermissionId");

        // Unique pair from OnModelCreating: a role holds each permission once.
        migrationBuilder.CreateIndex(
            name: "IX_RolePermissions_RoleId_PermissionId",
            table: "RolePermissions",
            columns: new[] { "RoleId", "PermissionId" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_ServiceAssignments_BusinessDivisionId",
            table: "ServiceAssignments",
            column: "BusinessDivisionId");

        // Filtered to IsActive = 1, so only active assignments enter this index, keyed by driver
        // and window. It serves searches for a driver's active assignments in a time range. It is
        // not unique, and the database does not reject overlapping windows.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceAssignments_DriverId_StartAt_EndAt",
            table: "ServiceAssignments",
            columns: new[] { "DriverId", "StartAt", "EndAt" },
            filter: "[IsActive] = 1");

        // SourceType and SourceId index for finding a booking's assignments. It is not unique, so
        // one booking can have several assignments.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceAssignments_SourceType_SourceId",
            table: "ServiceAssignments",
            columns: new[] { "SourceType", "SourceId" });

        // The vehicle counterpart of the driver index, with the same IsActive filter.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceAssignments_VehicleId_StartAt_EndAt",
            table: "ServiceAssignments",
            columns: new[] { "VehicleId", "StartAt", "EndAt" },
            filter: "[IsActive] = 1");

        // SourceType and SourceId index for reading one booking's status history.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceStatusHistory_SourceType_SourceId",
            table: "ServiceStatusHistory",
            columns: new[] { "SourceType", "SourceId" });

        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactionLines_ServiceTransactionId",
            table: "ServiceTransactionLines",
            column: "ServiceTransactionId");

        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactionLines_TaxConfigurationId",
            table: "ServiceTransactionLines",
            column: "TaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactions_BusinessDivisionId",
            table: "ServiceTransactions",
            column: "BusinessDivisionId");

        // Customer, BillingStatus and ServiceDate. Being led by the customer, it also serves the
        // customer key. Its column order fits selecting a customer's transactions by billing
        // status over a range of service dates.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactions_CorporateCustomerId_BillingStatus_ServiceDate",
            table: "ServiceTransactions",
            columns: new[] { "CorporateCustomerId", "BillingStatus", "ServiceDate" });

        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactions_InvoiceId",
            table: "ServiceTransactions",
            column: "InvoiceId");

        // Unique (SourceType, SourceId): a source owns at most one service transaction, so a
        // second insert for the same booking fails on save.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactions_SourceType_SourceId",
            table: "ServiceTransactions",
            columns: new[] { "SourceType", "SourceId" },
            unique: true);

        // Unique transaction number.
        migrationBuilder.CreateIndex(
            name: "IX_ServiceTransactions_TransactionNumber",
            table: "ServiceTransactions",
            column: "TransactionNumber",
            unique: true);

        // Unique tax code, soft-deleted codes included.
        migrationBuilder.CreateIndex(
            name: "IX_TaxConfigurations_Code",
            table: "TaxConfigurations",
            column: "Code",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_TravelBookings_BookingNumber",
            table: "TravelBookings",
            column: "BookingNumber",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_TravelBookings_CorporateCustomerId_Status",
            table: "TravelBookings",
            columns: new[] { "CorporateCustomerId", "Status" });

        // PNR lookup index, not unique.
        migrationBuilder.CreateIndex(
            name: "IX_TravelBookings_Pnr",
            table: "TravelBookings",
            column: "Pnr");

        migrationBuilder.CreateIndex(
            name: "IX_TravelBookings_ServiceTransactionId",
            table: "TravelBookings",
            column: "ServiceTransactionId");

        migrationBuilder.CreateIndex(
            name: "IX_TravelCharges_TaxConfigurationId",
            table: "TravelCharges",
            column: "TaxConfigurationId");

        migrationBuilder.CreateIndex(
            name: "IX_TravelCharges_TravelBookingId",
            table: "TravelCharges",
            column: "TravelBookingId");

        migrationBuilder.CreateIndex(
            name: "IX_TravelPassengers_TravelBookingId",
            table: "TravelPassengers",
            column: "TravelBookingId");

        // Unique plate number, soft-deleted vehicles included.
        migrationBuilder.CreateIndex(
            name: "IX_Vehicles_PlateNumber",
            table: "Vehicles",
            column: "PlateNumber",
            unique: true);

        // Index on vehicle status.
        migrationBuilder.CreateIndex(
            name: "IX_Vehicles_Status",
            table: "Vehicles",
            column: "Status");

        migrationBuilder.CreateIndex(
            name: "IX_Vehicles_VehicleCategoryId",
            table: "Vehicles",
            column: "VehicleCategoryId");

        // Unique (DocumentType, DocumentId) from OnModelCreating: a document has at most one ZATCA
        // record.
        migrationBuilder.CreateIndex(
            name: "IX_ZatcaInvoices_DocumentType_DocumentId",
            table: "ZatcaInvoices",
            columns: new[] { "DocumentType", "DocumentId" },
            unique: true);

        // Unique submission id: one response per submission.
        migrationBuilder.CreateIndex(
            name: "IX_ZatcaResponses_ZatcaSubmissionId",
            table: "ZatcaResponses",
            column: "ZatcaSubmissionId",
            unique: true);

        // Lookup by ZATCA record. It is not unique, so a record can have several submissions.
        migrationBuilder.CreateIndex(
            name: "IX_ZatcaSubmissions_ZatcaInvoiceId",
            table: "ZatcaSubmissions",
            column: "ZatcaInvoiceId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down drops each table only after every table whose foreign keys point at it. Leaf tables
        // go first (settings, Identity links, charges, lines, allocations, histories), then
        // bookings, notes and payments, and finally the master tables. Swapping two drops can make
        // SQL Server refuse a drop, because a foreign key would still refer to the table.
        migrationBuilder.DropTable(
            name: "ApplicationSettings");

        migrationBuilder.DropTable(
            name: "AspNetRoleClaims");

        migrationBuilder.DropTable(
            name: "AspNetUserClaims");

        migrationBuilder.DropTable(
            name: "AspNetUserLogins");

        migrationBuilder.DropTable(
            name: "AspNetUserRoles");

        migrationBuilder.DropTable(
            name: "AspNetUserTokens");

        migrationBuilder.DropTable(
            name: "AuditLogs");

        migrationBuilder.DropTable(
            name: "ChauffeurAssignments");

        migrationBuilder.DropTable(
            name: "ChauffeurCharges");

        migrationBuilder.DropTable(
            name: "CreditNoteLine");

        migrationBuilder.DropTable(
            name: "CurrencyConfigurations");

        migrationBuilder.DropTable(
            name: "CustomerActivities");

        migrationBuilder.DropTable(
            name: "CustomerAddresses");

        migrationBuilder.DropTable(
            name: "CustomerContacts");

        migrationBuilder.DropTable(
            name: "CustomerContracts");

        migrationBuilder.DropTable(
            name: "CustomerCreditLimits");

        migrationBuilder.DropTable(
            name: "CustomerDocuments");

        migrationBuilder.DropTable(
            name: "CustomerLedgers");

        migrationBuilder.DropTable(
            name: "CustomerNotes");

        migrationBuilder.DropTable(
            name: "DebitNoteLine");

        migrationBuilder.DropTable(
            name: "DocumentSequences");

        migrationBuilder.DropTable(
            name: "FlightSegments");

        migrationBuilder.DropTable(
            name: "HotelChauffeurCharges");

        migrationBuilder.DropTable(
            name: "InvoiceLines");

        migrationBuilder.DropTable(
            name: "InvoicePayments");

        migrationBuilder.DropTable(
            name: "InvoiceTaxBreakdowns");

        migrationBuilder.DropTable(
            name: "LoginHistories");

        migrationBuilder.DropTable(
            name: "NotificationLogs");

        migrationBuilder.DropTable(
            name: "RentalAgreements");

        migrationBuilder.DropTable(
            name: "RentalBookingCharges");

        migrationBuilder.DropTable(
            name: "RolePermissions");

        migrationBuilder.DropTable(
            name: "ServiceAssignments");

        migrationBuilder.DropTable(
            name: "ServiceStatusHistory");

        migrationBuilder.DropTable(
            name: "ServiceTransactionLines");

        migrationBuilder.DropTable(
            name: "TaxCalculationAudits");

        migrationBuilder.DropTable(
            name: "TravelCharges");

        migrationBuilder.DropTable(
            name: "TravelPassengers");

        migrationBuilder.DropTable(
            name: "ZatcaAuditLogs");

        migrationBuilder.DropTable(
            name: "ZatcaCertificates");

        // Responses go before ZatcaSubmissions, and submissions before ZatcaInvoices.
        migrationBuilder.DropTable(
            name: "ZatcaResponses");

        // AspNetUsers is dropped after its claims, logins, roles and tokens tables.
        migrationBuilder.DropTable(
            name: "AspNetUsers");

        migrationBuilder.DropTable(
            name: "ChauffeurBookings");

        migrationBuilder.DropTable(
            name: "CreditNotes");

        migrationBuilder.DropTable(
            name: "DebitNotes");

        migrationBuilder.DropTable(
            name: "Airlines");

        // HotelTransfers goes after HotelChauffeurCharges, which points at it.
        migrationBuilder.DropTable(
            name: "HotelTransfers");

        migrationBuilder.DropTable(
            name: "Payments");

        migrationBuilder.DropTable(
            name: "RentalBookings");

        // AspNetRoles goes after role claims, user roles and role permissions.
        migrationBuilder.DropTable(
            name: "AspNetRoles");

        migrationBuilder.DropTable(
            name: "Permissions");

        migrationBuilder.DropTable(
            name: "TravelBookings");

        migrationBuilder.DropTable(
            name: "ZatcaSubmissions");

        // Drivers goes after every assignment and transfer table that names a driver.
        migrationBuilder.DropTable(
            name: "Drivers");

        migrationBuilder.DropTable(
            name: "HotelGuests");

        // Vehicles goes after rentals, chauffeur assignments, service assignments and transfers,
        // and before VehicleCategories.
        migrationBuilder.DropTable(
            name: "Vehicles");

        migrationBuilder.DropTable(
            name: "ZatcaInvoices");

        migrationBuilder.DropTable(
            name: "HotelBookings");

        migrationBuilder.DropTable(
            name: "VehicleCategories");

        migrationBuilder.DropTable(
            name: "Hotels");

        // ServiceTransactions goes after the four booking tables and its own lines, since all of
        // them point at it.
        migrationBuilder.DropTable(
            name: "ServiceTransactions");

        migrationBuilder.DropTable(
            name: "BusinessDivisions");

        // Invoices goes after its lines, tax breakdowns, allocations, notes and the service
        // transactions that reference it.
        migrationBuilder.DropTable(
            name: "Invoices");

        migrationBuilder.DropTable(
            name: "TaxConfigurations");

        // BillingPeriods and Companies follow Invoices, which referenced both.
        migrationBuilder.DropTable(
            name: "BillingPeriods");

        migrationBuilder.DropTable(
            name: "Companies");

        // CorporateCustomers goes last, once every table with a customer key is gone.
        migrationBuilder.DropTable(
            name: "CorporateCustomers");
    }
}
