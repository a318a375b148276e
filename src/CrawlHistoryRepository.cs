/*
 * Records crawl history and reads the current crawl status in a SQL Server database, using a
 * connection string read once from web configuration. Save inserts a row holding a content count.
 * GetCurrentStatus calls a stored procedure and copies its Status and Progress columns into a
 * model. Each call opens its own connection and closes it before returning.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class CrawlHistoryRepository : IJallavikCrawlHistoryRepository
    {
        private const string SaveCrawlHistoryQuery = @"INSERT INTO [EpiserverFindCrawlHistory] (ContentCount) VALUES (@ContentCount);";
        private const string GetCurrentCrawlStatusStore = "[dbo].[EpiserverFind_GetCrawlStatus]";

        private SqlConnectionStringBuilder _connectionStringBuilder;

        private string ConnectionString
        {
            get { return _connectionStringBuilder.ConnectionString; }
        }

        public CrawlHistoryRepository()
        {
            // If the entry is missing, the indexer returns null and the ToString call throws, so
            // construction fails rather than a later query.
            var connectionString = WebConfigurationManager.ConnectionStrings["Jallavik.DbConnection"].ToString();
            _connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
        }

        public void Save(int contentCount)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();

                    using (var command = new SqlCommand(SaveCrawlHistoryQuery, connection))
                    {
                        command.CommandType = CommandType.Text;
                        // The count is sent as a typed Int parameter rather than placed into the
                        // SQL text.
                        command.Parameters.Add(new SqlParameter("@ContentCount", SqlDbType.Int)).Value = contentCount;
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Reads every row the procedure returns and keeps the last row's values; with no rows,
        /// both properties keep the model's defaults. Null columns map to null, and non-null values
        /// must be string-typed for GetString to succeed.
        /// </summary>
        public CrawlStatusModel GetCurrentStatus()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                var result = new CrawlStatusModel();
                try
                {
                    connection.Open();

                    using (var command = new SqlCommand(GetCurrentCrawlStatusStore, connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        using (var objReader = command.ExecuteReader())
                        {
                            while (objReader.Read())
                            {
                                // The ordinal is looked up twice per column, and a column name the
                                // result lacks makes GetOrdinal throw IndexOutOfRangeException.
                                result.Status = objReader.IsDBNull(objReader.GetOrdinal("Status"))
                                    ? null
                                    : objReader.GetString(objReader.GetOrdinal("Status"));
                                result.Progress = objReader.IsDBNull(objReader.GetOrdinal("Progress"))
                                    ? null
                                    : objReader.GetString(objReader.GetOrdinal("Progress"));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    connection.Close();
                }
                return result;
            }
        }
    }
}
