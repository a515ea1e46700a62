// Stand-in for the SQL dialect classes of the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder). The caller picks one per connection; the
// stand-in's parser reads the same SELECT form for all of them.
namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    public abstract class BaseSyntaxProvider
    {
    }

    public class MSAccessSyntaxProvider : BaseSyntaxProvider { }
    public class OracleSyntaxProvider : BaseSyntaxProvider { }
    public class DB2SyntaxProvider : BaseSyntaxProvider { }
    public class MSSQLSyntaxProvider : BaseSyntaxProvider { }
    public class MySQLSyntaxProvider : BaseSyntaxProvider { }
    public class TeradataSyntaxProvider : BaseSyntaxProvider { }
    public class NetezzaSyntaxProvider : BaseSyntaxProvider { }
    public class SybaseSyntaxProvider : BaseSyntaxProvider { }
    public class PostgreSQLSyntaxProvider : BaseSyntaxProvider { }
    public class Impala_Spark_SyntaxProvider : BaseSyntaxProvider { }
    public class HanaDBSyntaxProvider : BaseSyntaxProvider { }
    public class CassandraSyntaxProvider : BaseSyntaxProvider { }
    public class AutoSyntaxProvider : BaseSyntaxProvider { }
}
