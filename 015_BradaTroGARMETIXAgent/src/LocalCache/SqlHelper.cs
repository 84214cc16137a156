/*
 * Builds typed parameters for provider-neutral ADO.NET commands and runs commands through small
 * helpers. Each parameter method asks the given DbProviderFactory for a parameter and sets its
 * name, DbType and value, so callers never touch provider-specific classes. A command can be run
 * as a single integer scalar, or as a series of non-queries that reuse one command object. Its
 * text can also be rendered as a readable string with the parameter values written in.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using BradaTro.Common.Utilities.Logging;

namespace BradaTro.GARMETIX.Agent.LocalCache
{
   internal static class SqlHelper
   {
       internal static DbParameter CreateParamString(DbProviderFactory factory, string name, int size, string value)
       {
           DbParameter param = factory.CreateParameter();
           param.ParameterName = name;
           param.DbType = DbType.String;
           param.Size = size;
           param.Value = value;
           return param;
       }

       /// <summary>
       /// Passes the wrapped DateTime to the overload below; reading Value on a null SqlDateTime
       /// throws, so callers must pass a non-null date.
       /// </summary>
       internal static DbParameter CreateParamDate(DbProviderFactory factory, string name, SqlDateTime value)
       {
           return CreateParamDate(factory, name, value.Value);
       }

       internal static DbParameter CreateParamDate(DbProviderFactory factory, string name, DateTime value)
       {
           DbParameter param = factory.CreateParameter();
           param.ParameterName = name;
           param.DbType = DbType.DateTime;
           param.Value = value;
           return param;
       }

       internal static DbParameter CreateParamInt32(DbProviderFactory factory, string name, Int32 value)
       {
           DbParameter param = factory.CreateParameter();
           param.ParameterName = name;
           param.DbType = DbType.Int32;
           param.Value = value;
           return param;
       }

       /// <summary>
       /// No value is set here; the provider fills it in when the command executes, and callers
       /// read the parameter's Value afterwards.
       /// </summary>
       internal static DbParameter CreateOutParamInt32(DbProviderFactory factory, string name)
       {
           DbParameter param = factory.CreateParameter();
           param.ParameterName = name;
           param.Direction = ParameterDirection.Output;
           param.DbType = DbType.Int32;
           return param;
       }

       internal static int ExecuteScalarInt32(DbCommand command)
       {
           object res = command.ExecuteScalar();
           // A missing row (null) and a database NULL (DBNull) both map to -1, so the result
           // cannot be told apart from a stored -1.
           if (res == DBNull.Value || res == null)
           {
               return -1;
           }

           return Convert.ToInt32(res);
       }

       internal static void ExecuteNonQueries(DbCommand command, ILogger logger, params string[] queries)
       {
           // Queries run in the given order on the same command, keeping its connection,
           // transaction and parameters; the first query that fails throws, and later ones are not
           // run.
           foreach (string query in queries)
           {
               command.CommandText = query;
               command.ExecuteNonQuery();
           }
       }

       internal static void ExecuteNonQueries(DbCommand command, params string[] queries)
       {
           ExecuteNonQueries(command, null, queries);
       }

       internal static string ResolveParameterisedQuery(DbCommand command)
       {
           string str = command.CommandText;
           for (int i = 0; i < command.Parameters.Count; ++i)
           {
               DbParameter param = command.Parameters[i];
               string paramValue = string.Empty;
               switch (param.DbType)
               {
                   case DbType.String:
                       paramValue = string.Format("'{0}'", param.Value);
                       break;
                   default:
                       paramValue = Convert.ToString(param.Value);
                       break;
               }
               // Example: with text "WHERE a=@a" and a String parameter @a holding x, the result
               // is "WHERE a='x'"; an Int32 @a holding 5 gives "WHERE a=5".
               str = str.Replace(param.ParameterName, paramValue);
           }
           return str;

       }
   }
}
