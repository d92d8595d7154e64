/*
 * Storage for SearchObject rows that uses only the base CRUD methods.
 */
using Architect.MobileApp.Models;

namespace Architect.MobileApp.Services.Repositories
{
    public class SearchObjectRepository : BaseRepository<SearchObject>
    {
    }
}
