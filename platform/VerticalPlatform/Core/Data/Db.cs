using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Web.Hosting;
using Mono.Data.Sqlite;

namespace VerticalPlatform.Core.Data
{
	/// <summary>
	/// Opens the connection named in web.config's connectionStrings, runs parameterised SQL and maps
	/// rows onto entities by column name.
	/// </summary>
	public static class Db
	{
		public const string ConnectionName = "VerticalPlatform";

		/// <summary>Opens the database file named by the environment variable OBMEMEX_DB (set by ./start), else the configured one.</summary>
		public static SqliteConnection Open()
		{
			string connectionString = null;
			string databaseFile = Environment.GetEnvironmentVariable("OBMEMEX_DB");
			if (!string.IsNullOrEmpty(databaseFile))
			{
				connectionString = "Data Source=" + databaseFile;
			}

			if (connectionString == null)
			{
				ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionName];
				if (settings == null)
				{
					throw new DataException("Connection string '" + ConnectionName + "' is not configured.");
				}

				connectionString = settings.ConnectionString;
				if (connectionString.Contains("|DataDirectory|") && HostingEnvironment.IsHosted)
				{
					connectionString = connectionString.Replace("|DataDirectory|", HostingEnvironment.MapPath("~/App_Data"));
				}
			}

			// Each statement commits on its own: a caller's TransactionScope does not enlist the file (the provider cannot
			// commit an enlisted connection once it is closed).
			var connection = new SqliteConnection(connectionString + ";Enlist=N");
			connection.Open();
			return connection;
		}

		private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
		{
			var command = new SqliteCommand(sql, connection);
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				object value = args[i + 1];
				if (value is Enum)
				{
					value = Convert.ToInt32(value);
				}

				command.Parameters.AddWithValue((string)args[i], value ?? DBNull.Value);
			}

			return command;
		}

		/// <summary>Runs a statement; args are name/value pairs ("@id", 5, ...). Returns the rows changed.</summary>
		public static int Execute(string sql, params object[] args)
		{
			using (SqliteConnection connection = Open())
			using (SqliteCommand command = Command(connection, sql, args))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>Runs an insert and returns the new row's id.</summary>
		public static int Insert(string sql, params object[] args)
		{
			using (SqliteConnection connection = Open())
			using (SqliteCommand command = Command(connection, sql + "; SELECT last_insert_rowid();", args))
			{
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		public static object Scalar(string sql, params object[] args)
		{
			using (SqliteConnection connection = Open())
			using (SqliteCommand command = Command(connection, sql, args))
			{
				object value = command.ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}

		public static List<T> Query<T>(string sql, params object[] args) where T : new()
		{
			var list = new List<T>();
			using (SqliteConnection connection = Open())
			using (SqliteCommand command = Command(connection, sql, args))
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				PropertyInfo[] properties = Properties(typeof(T), reader);
				while (reader.Read())
				{
					list.Add(Map<T>(reader, properties));
				}
			}

			return list;
		}

		public static T Single<T>(string sql, params object[] args) where T : class, new()
		{
			List<T> list = Query<T>(sql, args);
			return list.Count > 0 ? list[0] : null;
		}

		/// <summary>Fills a collection type (a List of T) with the rows.</summary>
		public static TCollection QueryInto<TCollection, T>(string sql, params object[] args)
			where TCollection : ICollection<T>, new() where T : new()
		{
			var collection = new TCollection();
			foreach (T item in Query<T>(sql, args))
			{
				collection.Add(item);
			}

			return collection;
		}

		/// <summary>The writable property each column maps onto (null where none does); null for a scalar type, which takes the first column.</summary>
		private static PropertyInfo[] Properties(Type type, IDataRecord record)
		{
			if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
			{
				return null;
			}

			var properties = new PropertyInfo[record.FieldCount];
			for (int i = 0; i < record.FieldCount; i++)
			{
				PropertyInfo property = type.GetProperty(record.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				properties[i] = property != null && property.CanWrite ? property : null;
			}

			return properties;
		}

		private static T Map<T>(IDataRecord record, PropertyInfo[] properties) where T : new()
		{
			if (properties == null)
			{
				return (T)ConvertValue(record.GetValue(0), typeof(T));
			}

			var item = new T();
			for (int i = 0; i < properties.Length; i++)
			{
				if (properties[i] != null)
				{
					properties[i].SetValue(item, ConvertValue(record.GetValue(i), properties[i].PropertyType));
				}
			}

			return item;
		}

		private static object ConvertValue(object value, Type type)
		{
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || value == DBNull.Value)
			{
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			}

			if (target.IsEnum)
			{
				return Enum.ToObject(target, Convert.ToInt32(value));
			}

			if (target == typeof(bool))
			{
				return Convert.ToInt64(value) != 0;
			}

			if (target == typeof(DateTime))
			{
				return value is DateTime ? value : DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}

			if (target == typeof(Guid))
			{
				return value is Guid ? value : new Guid(value.ToString());
			}

			return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
