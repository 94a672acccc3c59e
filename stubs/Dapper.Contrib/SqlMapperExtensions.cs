// Stand-in for Dapper.Contrib (not served here): the Table, Key and Write attributes and the Insert
// extension that the back end calls, written from its callers. Insert writes one entity, or each item
// of a list, into the [Table] name, leaving out [Key] (database-generated) and [Write(false)]
// properties, with the values as parameters through Dapper.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) { Name = tableName; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write) { Write = write; }
        public bool Write { get; }
    }

    public static class SqlMapperExtensions
    {
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            if (entityToInsert is IEnumerable list)
            {
                long adet = 0;
                foreach (object item in list)
                    adet += InsertOne(connection, item, transaction, commandTimeout);
                return adet;
            }
            return InsertOne(connection, entityToInsert, transaction, commandTimeout);
        }

        static long InsertOne(IDbConnection connection, object entity, IDbTransaction transaction, int? commandTimeout)
        {
            Type type = entity.GetType();
            string table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
            var columns = type.GetProperties()
                .Where(p => p.GetCustomAttribute<KeyAttribute>() == null && (p.GetCustomAttribute<WriteAttribute>()?.Write ?? true))
                .Select(p => p.Name).ToList();
            string sql = "insert into " + table + " (" + string.Join(", ", columns) + ") values (@" + string.Join(", @", columns) + ")";
            return connection.Execute(sql, entity, transaction, commandTimeout);
        }
    }
}
