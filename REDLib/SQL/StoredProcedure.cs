/*
 * Wraps one ODBC command. AddParameter appends positional inputs and AddOutput names expected
 * columns. Run or RunReader builds the call text from the parameter count at execution time, so
 * every parameter must be added before running. Run copies the first row into a case-insensitive
 * dictionary that GetOutput reads back.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;

namespace REDLib.SQL
{
    /// <summary>
    /// Calls a database function as SELECT * FROM name(?, ...) with the inputs as ODBC parameters.
    /// Run() reads the one returned row into the outputs by name; RunReader() returns the rows.
    /// </summary>
    public class StoredProcedure : IDisposable
    {
        private readonly string Name;
        private readonly OdbcCommand Command;
        private readonly Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public StoredProcedure(string procedureName, OdbcConnection connection)
        {
            Name = procedureName;
            Command = connection.CreateCommand();
        }

        public StoredProcedure AddParameter(string name, object value) => AddParameter(name, value, -1);

        public StoredProcedure AddParameter(string name, object value, int size)
        {
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            // byte has no PostgreSQL type of its own; it goes as a smallint.
            if (value is byte b)
                value = (short)b;
            // ODBC binds by position, so the ? marks take the parameters in the order they were
            // added; null becomes DBNull.Value.
            Command.Parameters.Add(new OdbcParameter(name, value ?? DBNull.Value));
            return this;
        }

        public StoredProcedure AddOutput<T>(string name) => AddOutput(name, -1);

        public StoredProcedure AddOutput<T>(string name, int size) => AddOutput(name, size);

        public StoredProcedure AddOutput(string name, int size)
        {
            // Registers the name with null, so GetOutput returns default(T) until Run fills it.
            Outputs[name] = null;
            return this;
        }

        public StoredProcedure Run()
        {
            using (var reader = RunReader())
            {
                if (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        Outputs[reader.GetName(i)] = reader.GetValue(i);
                }
            }
            return this;
        }

        public OdbcDataReader RunReader()
        {
            // One mark per parameter: three parameters give SELECT * FROM name(?, ?, ?), and none
            // gives name().
            var marks = string.Join(", ", Enumerable.Repeat("?", Command.Parameters.Count));
            Command.CommandText = $"SELECT * FROM {Name}({marks})";
            return Command.ExecuteReader();
        }

        public T GetOutput<T>(string name)
        {
            // Missing, null and DBNull values all give default(T). Other values go through
            // Convert.ChangeType, so an Int64 column read as int is converted.
            if (!Outputs.TryGetValue(name, out var value) || value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Disposes the command only; a reader returned by RunReader is the caller's to dispose.
        /// </summary>
        public void Dispose() => Command.Dispose();
    }
}
