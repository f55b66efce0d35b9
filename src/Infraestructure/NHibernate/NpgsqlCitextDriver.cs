using NHibernate.Driver;
using NHibernate.SqlTypes;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Data.Common;

namespace BRAVITRA.Infraestructure.NHibernate
{
    /// <summary>
    /// SQL Server's default collation compares text without regard to case, and the windows rely
    /// on it (their searches send the typed text upper-cased). On PostgreSQL the schema's text
    /// columns are citext, and this driver sends text parameters as citext, so comparisons and LIKE
    /// ignore case there too.
    /// </summary>
    public class NpgsqlCitextDriver : NpgsqlDriver
    {
        protected override void InitializeParameter(DbParameter dbParam, string name, SqlType sqlType)
        {
            base.InitializeParameter(dbParam, name, sqlType);
            if (sqlType.DbType == DbType.String || sqlType.DbType == DbType.AnsiString)
                ((NpgsqlParameter)dbParam).NpgsqlDbType = NpgsqlDbType.Citext;
        }
    }
}
