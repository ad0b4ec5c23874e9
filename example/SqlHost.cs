// Does SQL Server's part for the library: reads calls from standard input, one a line, as a function
// name of SqlSyunew3 and its arguments ('quoted text', NULL, 0x hex for varbinary, or plain values),
// calls the function with SQL-typed arguments and prints the result. All lines run in one process,
// so the library's static buffers and LastError carry from call to call.
using System;
using System.Data.SqlTypes;
using System.Reflection;
using System.Text.RegularExpressions;
namespace SQLSyunew3
{
    class SqlHost
    {
        static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                {
                    continue;
                }
                try
                {
                    object result = Call(Regex.Matches(line, @"'([^']*)'|\S+"));
                    SqlBinary bin = result is SqlBinary ? (SqlBinary)result : SqlBinary.Null;
                    Console.WriteLine(bin.IsNull ? result.ToString() : "0x" + BitConverter.ToString(bin.Value).Replace("-", ""));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
            }
        }

        static object Call(MatchCollection words)
        {
            MethodInfo function = typeof(SqlSyunew3).GetMethod(words[0].Value);
            if (function == null)
            {
                throw new MissingMethodException("SqlSyunew3", words[0].Value);
            }
            ParameterInfo[] parameters = function.GetParameters();
            if (parameters.Length != words.Count - 1)
            {
                throw new ArgumentException(function.Name + " takes " + parameters.Length + " arguments");
            }
            object[] args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = ToSql(words[i + 1], parameters[i].ParameterType);
            }
            return function.Invoke(null, args);
        }

        /// <summary>
        /// Converts one argument to its parameter's type: SqlString, byte[] or a Sql type with Parse.
        /// </summary>
        static object ToSql(Match word, Type type)
        {
            bool quoted = word.Groups[1].Success;
            string text = quoted ? word.Groups[1].Value : word.Value;
            if (!quoted && text.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return type == typeof(byte[]) ? null : type.GetField("Null").GetValue(null);
            }
            if (type == typeof(SqlString))
            {
                return new SqlString(text);
            }
            if (type == typeof(byte[]))
            {
                if (quoted || !text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FormatException("varbinary is written 0x and hex digits: " + text);
                }
                byte[] bin = new byte[(text.Length - 2) / 2];
                for (int i = 0; i < bin.Length; i++)
                {
                    bin[i] = Convert.ToByte(text.Substring(2 + 2 * i, 2), 16);
                }
                return bin;
            }
            return type.GetMethod("Parse", new Type[] { typeof(string) }).Invoke(null, new object[] { text });
        }
    }
}
