using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SaudiOperationsCRM.Infrastructure.Persistence;

#nullable disable

namespace SaudiOperationsCRM.Infrastructure.Persistence.Migrations
{
    internal partial class ApplicationDbContextModelSnapshot : ModelSnapshot
    {
    }
}
