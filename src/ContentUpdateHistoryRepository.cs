/*
 * Keeps a SQL Server history of indexing work in the CMS database, reading the connection string
 * once when the object is built. Each record call opens its own connection. It first runs the CMS
 * stored procedure that updates the item's search date, then inserts a status row for the item and
 * language. GetContentToIndex sends a batch of id and language pairs as a table-valued parameter
 * to a stored procedure and returns whatever status rows it yields. RemoveAllContentComplete
 * clears the whole history table.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;

namespace Jallavik.Cms.Find
{
    public class ContentUpdateHistoryRepository : IJallavikContentUpdateHistoryRepository
    {
        /// <summary>
        /// The status column stores the enum member name as text, for example "Indexed" or
        /// "Deleted".
        /// </summary>
        private const string SaveContentHistoryQuery = "INSERT INTO EpiserverFindContentUpdateHistory (ContentId, Status,LanguageId) VALUES (@ContentId, @Status,@LanguageId);";
        private const string DeleteContentHistoryQuery = "DELETE FROM EpiserverFindContentUpdateHistory;";
        /// <summary>
        /// The stored procedure takes one table-valued parameter of the user-defined table type
        /// [dbo].[ContentWithLanguage].
        /// </summary>
        private const string GetContentHistoryToIndexStore = "[dbo].[EpiserverFind_GetContentHistoryToIndex]";

        /// <summary>
        /// The member names are what get stored, so renaming a member changes the values written to
        /// the database.
        /// </summary>
        public enum ContentStatus
        {
            Indexed,
            Deleted,
            Published,
            AddedToIndex
        }

        private string ConnectionString
        {
            get
            {
                return _connectionStringBuilder.ConnectionString;
            }
        }

        private SqlConnectionStringBuilder _connectionStringBuilder; 

        /// <summary>
        /// Reads the "Jallavik.DbConnection" entry from the web configuration. Building this object
        /// fails if that entry is absent.
        /// </summary>
        public ContentUpdateHistoryRepository()
        {
            string connStr = WebConfigurationManager.ConnectionStrings["Jallavik.DbConnection"].ToString();
            _connectionStringBuilder = new SqlConnectionStringBuilder(connStr);
        }

        public void IndexComplete(ContentId content)
        {
            SaveContentWithStatus(content, ContentStatus.Indexed);
        }

        public void DeleteComplete(ContentId content)
        {
            SaveContentWithStatus(content, ContentStatus.Deleted);
        }

        /// <summary>
        /// The table built here must match the ContentWithLanguage type's columns: ContentId as
        /// long, then LanguageId as int. An empty list still calls the procedure, with an empty
        /// table. Every row the procedure returns becomes one status item, in the order it was
        /// read.
        /// </summary>
        public List<ContentUpdateStatus> GetContentToIndex(List<ContentId> contents)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    List<ContentUpdateStatus> statusList = new List<ContentUpdateStatus>();
                    connection.Open();

                    using (SqlCommand command = new SqlCommand(GetContentHistoryToIndexStore, connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        DataTable contentWithLanguageTable = new DataTable();
                        contentWithLanguageTable.Columns.Add("ContentId", typeof(long));
                        contentWithLanguageTable.Columns.Add("LanguageId", typeof(int));
                        foreach (ContentId content in contents)
                        {
                            contentWithLanguageTable.Rows.Add(content.Id, content.Language);
                        }
                        // A table-valued parameter needs SqlDbType.Structured and the server type
                        // name. Without them the DataTable cannot be passed to the procedure.
                        SqlParameter param= command.Parameters.AddWithValue("@ContentWithLanguage", contentWithLanguageTable);
                        param.SqlDbType = SqlDbType.Structured;
                        param.TypeName = "[dbo].[ContentWithLanguage]";

                        using (IDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                long contentId= dataReader.GetInt64(dataReader.GetOrdinal("ContentId"));
                                int languageId= dataReader.GetInt32(dataReader.GetOrdinal("LanguageId"));
                                // A NULL Status is returned as null, so callers can tell an item
                                // with no history from one that has a status.
                                string status = dataReader.IsDBNull(dataReader.GetOrdinal("Status")) ? null : dataReader.GetString(dataReader.GetOrdinal("Status"));
                                statusList.Add(new ContentUpdateStatus { ContentId=contentId,LanguageId=languageId,Status=status});
                            }
                        }
                    }
                    return statusList;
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
        /// The DELETE has no WHERE clause, so every history row for every item and language is
        /// removed.
        /// </summary>
        public void RemoveAllContentComplete()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();

                    using (SqlCommand deleteContentHistoryCommand = new SqlCommand(DeleteContentHistoryQuery, connection))
                    {
                        deleteContentHistoryCommand.CommandType = CommandType.Text;
                        deleteContentHistoryCommand.ExecuteNonQuery();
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
        /// Both commands run on one connection but not inside a transaction. If the insert fails,
        /// the search-date update from the first step stays in place, and the exception reaches the
        /// caller.
        /// </summary>
        private void SaveContentWithStatus(ContentId content, ContentStatus status)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();

                    UpdateContentLastCrawlDate(connection, content);

                    SaveStatus(connection, content, status);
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
        /// Calls the CMS stored procedure cms_updatecontentsearch for this item and language.
        /// content.Id is a string and must parse as a 64-bit integer, or Convert.ToInt64 throws.
        /// </summary>
        private void UpdateContentLastCrawlDate(SqlConnection connection, ContentId content)
        {
            using (SqlCommand updateContentHistoryCommand = new SqlCommand("cms_updatecontentsearch", connection))
            {
                updateContentHistoryCommand.CommandType = CommandType.StoredProcedure;
                updateContentHistoryCommand.Parameters.Add(new SqlParameter("@ContentId", SqlDbType.BigInt)).Value = Convert.ToInt64(content.Id);
                updateContentHistoryCommand.Parameters.Add(new SqlParameter("@LanguageId", SqlDbType.Int)).Value = content.Language;
                updateContentHistoryCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Appends a new row on every call rather than updating an old one. Indexing the same item
        /// twice therefore leaves two Indexed rows.
        /// </summary>
        private void SaveStatus(SqlConnection connection, ContentId content, ContentStatus status)
        {
            using (SqlCommand saveContentHistoryCommand = new SqlCommand(SaveContentHistoryQuery, connection))
            {
                saveContentHistoryCommand.CommandType = CommandType.Text;
                saveContentHistoryCommand.Parameters.Add(new SqlParameter("@ContentId", SqlDbType.BigInt)).Value = Convert.ToInt64(content.Id);
                saveContentHistoryCommand.Parameters.Add(new SqlParameter("@LanguageId", SqlDbType.Int)).Value = content.Language;
                saveContentHistoryCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.NVarChar)).Value = status.ToString();
                saveContentHistoryCommand.ExecuteNonQuery();
            }
        }
    }
}
