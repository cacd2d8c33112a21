// Stand-in for the SqlSugar ORM (no NuGet version of it is served here): the members this
// project calls, on a SQLite file through Microsoft.Data.Sqlite. Values go in as parameters.
using System.Globalization;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar;

[AttributeUsage(AttributeTargets.Class)]
public class SugarTable : Attribute
{
    public SugarTable(string tableName) => TableName = tableName;

    public string TableName { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class SugarColumn : Attribute
{
    public bool IsNullable { get; set; }

    public string ColumnName { get; set; }

    public bool IsPrimaryKey { get; set; }

    public bool IsIdentity { get; set; }
}

public class SqlSugarClient
{
    private readonly string connectionString;

    public SqlSugarClient(string connectionString)
    {
        this.connectionString = connectionString;
        CodeFirst = new CodeFirstProvider(this);
    }

    public CodeFirstProvider CodeFirst { get; }

    public Queryable<T> Queryable<T>() where T : new() => new(this);

    public Insertable<T> Insertable<T>(T entity) => new(this, entity);

    internal static string Table(Type type) => type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;

    internal static IEnumerable<(PropertyInfo Property, string Name, SugarColumn Column)> Columns(Type type) =>
        type.GetProperties().Select(p =>
        {
            var column = p.GetCustomAttribute<SugarColumn>() ?? new SugarColumn();
            return (p, column.ColumnName ?? p.Name, column);
        });

    internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    internal T Execute<T>(string sql, Func<SqliteCommand, T> run, IEnumerable<object> values = null)
    {
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        var i = 0;
        foreach (var value in values ?? Array.Empty<object>())
            command.Parameters.AddWithValue("@p" + i++, value ?? DBNull.Value);
        return run(command);
    }
}

public class CodeFirstProvider
{
    private readonly SqlSugarClient db;

    internal CodeFirstProvider(SqlSugarClient db) => this.db = db;

    /// <summary>
    /// Creates each entity's table if it is missing.
    /// </summary>
    public void InitTables(params Type[] entityTypes)
    {
        foreach (var type in entityTypes)
        {
            // Every primary key column is made INTEGER PRIMARY KEY whatever the property's type,
            // whereas SqlSugar gives a key the column type of its property.
            var columns = SqlSugarClient.Columns(type).Select(c => SqlSugarClient.Quote(c.Name) + " " + (c.Column.IsPrimaryKey
                ? "INTEGER PRIMARY KEY" + (c.Column.IsIdentity ? " AUTOINCREMENT" : "")
                : SqlType(c.Property.PropertyType) + (c.Column.IsNullable ? "" : " NOT NULL")));
            db.Execute($"CREATE TABLE IF NOT EXISTS {SqlSugarClient.Quote(SqlSugarClient.Table(type))} ({string.Join(", ", columns)})",
                c => c.ExecuteNonQuery());
        }
    }

    private static string SqlType(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(double) || type == typeof(float)) return "REAL";
        return type.IsPrimitive && type != typeof(char) ? "INTEGER" : "TEXT";
    }
}

public class Queryable<T> where T : new()
{
    private readonly SqlSugarClient db;

    internal Queryable(SqlSugarClient db) => this.db = db;

    public List<T> ToList() =>
        db.Execute($"SELECT * FROM {SqlSugarClient.Quote(SqlSugarClient.Table(typeof(T)))}", command =>
        {
            var columns = SqlSugarClient.Columns(typeof(T)).ToList();
            var rows = new List<T>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new T();
                foreach (var (property, name, _) in columns)
                {
                    var value = reader[name];
                    if (value is DBNull) continue;
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(row, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
                rows.Add(row);
            }
            return rows;
        });
}

public class Insertable<T>
{
    private readonly SqlSugarClient db;
    private readonly T entity;

    internal Insertable(SqlSugarClient db, T entity)
    {
        this.db = db;
        this.entity = entity;
    }

    /// <summary>
    /// Inserts the row, leaving identity columns to the database; gives the rows written.
    /// </summary>
    public int ExecuteCommand()
    {
        var columns = SqlSugarClient.Columns(typeof(T)).Where(c => !c.Column.IsIdentity).ToList();
        var names = string.Join(", ", columns.Select(c => SqlSugarClient.Quote(c.Name)));
        var values = string.Join(", ", columns.Select((_, i) => "@p" + i));
        return db.Execute($"INSERT INTO {SqlSugarClient.Quote(SqlSugarClient.Table(typeof(T)))} ({names}) VALUES ({values})",
            c => c.ExecuteNonQuery(), columns.Select(c => c.Property.GetValue(entity)));
    }
}
