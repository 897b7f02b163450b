/*
 * Exposes only the inherited DataAccessBase operations for Schedule2PlaylistEntity, adding
 * nothing.
 */
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    public class Schedule2PlaylistDataAccess : DataAccessBase<Schedule2PlaylistEntity>
    {

    }
}
