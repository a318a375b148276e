using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Jallavik.Cms.Common;
using Jallavik.Cms.Search;
using Microsoft.Practices.ObjectBuilder2;
using EPiServer.Find;
using EPiServer.Find.Optimizations;
using EPiServer.Find.Optimizations.Synonyms;
using EPiServer.Find.Optimizations.Synonyms.Api;

namespace Jallavik.Cms.Find.Provider
{
    public class EpiFindSynonyms : ISynonyms
    {
        /// <summary>
        /// A languageId below 1 matches every language, which is how Sync loads all sets. Ordering
        /// by SetId keeps each set's rows together so GetList can group them in a single pass.
        /// </summary>
        const string ProcGetSynonymSets = @"select SetId, TermId, Term, LanguageId, CustomId from search_synonym where LanguageId = @languageId OR @languageId < 1 order by SetId, Term";
        
        /// <summary>
        /// Rows come back ordered by Term, so the first term is the alphabetically first one, not
        /// necessarily the term that was added first.
        /// </summary>
        const string ProcGetSynonymSet = @"select SetId, TermId, Term, LanguageId, CustomId from search_synonym where SetId = @SetId order by SetId, Term";

        const string ProcAddSynonym = @"INSERT INTO search_synonym (SetId, TermId, Term, LanguageId, CustomId) VALUES (@SetId, @TermId, @Term, @LanguageId, @CustomId);";

        const string ProcDeleteSynonymSet = @"DELETE FROM search_synonym WHERE SetId = @SetId";

        const string ProcDeleteSynonym = @"DELETE FROM search_synonym WHERE TermId = @TermId";

        /// <summary>
        /// Resolves the column positions once per reader so rows are read by index rather than by
        /// name.
        /// </summary>
        private class SynonymOrdinals
        {
            private const string SetIdColumn = "SetId";
            private const string TermIdColumn = "TermId";
            private const string TermColumn = "Term";
            private const string LanguageIdColumn = "LanguageId";
            private const string CustomIdColumn = "CustomId";

            public SynonymOrdinals(IDataReader reader)
            {
                SetId = reader.GetOrdinal(SetIdColumn);
                TermId = reader.GetOrdinal(TermIdColumn);
                Term = reader.GetOrdinal(TermColumn);
                LanguageId = reader.GetOrdinal(LanguageIdColumn);
                CustomId = reader.GetOrdinal(CustomIdColumn);
            }

            public int SetId { get; private set; }
            public int TermId { get; private set; }
            public int Term { get; private set; }
            public int LanguageId { get; private set; }
            public int CustomId { get; private set; }
        }

        SqlConnectionStringBuilder _connectionStringBuilder = null;
        Cms.Search.SearchServerSettingsData _searchSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="EpiFindSynonyms"/> class.
        /// </summary>
        public EpiFindSynonyms() : base()
        {
            // The connection string is read here, once per instance, so every later call uses the
            // request information captured at construction.
            Initialize();
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        private string ConnectionString
        {
            get { return _connectionStringBuilder.ConnectionString; }
        }

        /// <summary>
        /// Gets the site database server.
        /// </summary>
        /// <value>The site database server.</value>
        string SiteDatabaseServer
        {
            get { return _connectionStringBuilder.DataSource; }
        }

        /// <summary>
        /// Gets the site database.
        /// </summary>
        /// <value>The site database.</value>
        string SiteDatabase
        {
            get { return _connectionStringBuilder.InitialCatalog; }
        }

        #region ISynonyms Members
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            var info = ObjectFactory.GetRequestInfoProvider().GetRequestInformation();
            _connectionStringBuilder = new SqlConnectionStringBuilder(info.ConnectionString);

            _searchSettings = new SearchServerSettingsManager().GetItem();
        }

        /// <summary>
        /// Gets a list of synonym sets.
        /// </summary>
        /// <param name="languageId">The language id.</param>
        /// <returns>
        /// A list of synonym sets for the language
        /// </returns>
        public List<SynonymSet> GetList(int languageId)
        {
            List<SynonymSet> retData = new List<SynonymSet>();
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(ProcGetSynonymSets, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new SqlParameter("@LanguageId", SqlDbType.Int)).Value = languageId;

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        SynonymOrdinals ords = new SynonymOrdinals(dr);
                        // Rows arrive sorted by SetId, so a change of SetId starts a new set.
                        // LanguageId is taken from the first row of each set.
                        SynonymSet l = null;

                        while (dr.Read())
                        {
                            var setId = dr.GetGuid(ords.SetId);
                            if (l == null || l.Id != setId)
                            {
                                l = new SynonymSet()
                                {
                                    Id = setId,
                                    LanguageId = dr.GetInt32(ords.LanguageId)
                                };

                                retData.Add(l);
                            }
                            // These are plain terms without CustomIds. Code that casts terms to
                            // EpiSynonymSetTerm must load them through GetItem.
                            l.Terms.Add(new SynonymSetTerm()
                            {
                                Id = dr.GetGuid(ords.TermId),
                                Term = dr.GetString(ords.Term)
                            });
                        }
                    }
                }
            }

            return retData;
        }

        /// <summary>
        /// Gets a synonym.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>A larticular synonym</returns>
        public SynonymSet GetItem(Guid id)
        {
            // Stays null when no row has this SetId; Update treats that as a new set.
            SynonymSet l = null;

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(ProcGetSynonymSet, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new SqlParameter("@SetId", SqlDbType.UniqueIdentifier)).Value = id;

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        SynonymOrdinals ords = new SynonymOrdinals(dr);

                        while (dr.Read())
                        {
                            if (l == null)
                            {
                                l = new SynonymSet()
                                {
                                    Id = dr.GetGuid(ords.SetId),
                                    LanguageId = dr.GetInt32(ords.LanguageId)
                                };
                            }


                            // CustomId holds comma-separated Find synonym ids, so "a,b" becomes
                            // ["a","b"] and an empty column becomes a single empty entry.
                            l.Terms.Add(new EpiSynonymSetTerm()
                            {
                                Id = dr.GetGuid(ords.TermId),
                                Term = dr.GetString(ords.Term),
                                CustomIds = dr.GetString(ords.CustomId).Split(',').ToList()
                            });
                        }

                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Edits a synonym set.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Update(SynonymSet data)
        {
            // Runs before any change so a duplicate is rejected without touching Find or the
            // table. AddSynonym skips this check when it is handed a transaction.
            VerifyNoDuplicates(data);

            var original = GetItem(data.Id);
            var client = Client.CreateFromConfig();

            if (original == null)
            {
                Add(data);

                return;
            }

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // we always find the base term if is added, but even if it is not a base term we will edit the base term.
                        // find the base term, or find the first term that has more than 1 custom ids
                        var baseTerm = original.Terms.FirstOrDefault(term => ((EpiSynonymSetTerm)term).CustomIds.Count > 1) ?? original.Terms.First();

                        // if terms were removed from the original set 
                        if (original.Terms.Where(term => !data.Terms.Contains(term)).ToList().Any())
                        {
                            // delete term from find
                            foreach (var customId in ((EpiSynonymSetTerm)baseTerm).CustomIds)
                            {
                                // Find calls are not part of the SQL transaction, so a later
                                // rollback does not bring these synonyms back.
                                client.Optimizations().Synonyms().Delete(customId);
                            }

                            foreach (var term in original.Terms)
                            {
                                // delete the term from db
                                DeleteTerm(term.Id, trans);
                            }

                            original.Terms = new List<SynonymSetTerm>();

                            // put the synonym back in
                            AddSynonym(data, conn, trans);
                            // AddSynonym commits or rolls back this transaction and closes the
                            // connection itself, so nothing more is done here.
                            return;
                        }

                        // else: we have just added terms, so we will edit the base term, no need to pay attention to adding new synonyms to the db table.

                        var epiBaseTerm = new EpiSynonymSetTerm()
                        {
                            Id = baseTerm.Id,
                            Term = baseTerm.Term,
                            CustomIds = ((EpiSynonymSetTerm)baseTerm).CustomIds
                        };

                        // epiBaseTerm shares the base term's CustomIds list, so the new Find ids
                        // are appended to the existing ones.
                        var termsToAdd = data.Terms.Where(term => !original.Terms.Contains(term)).ToList();

                        // delete the updated term from find and add it back in with all new terms
                        DeleteTerm(epiBaseTerm.Id, trans);
                        termsToAdd.Add(epiBaseTerm);

                        AddTerms(epiBaseTerm, termsToAdd, data, trans, client);

                        trans.Commit();

                    }
                    catch (Exception e) when (!(e is SynonymSetNotSavedException))
                    {
                        // The filter excludes SynonymSetNotSavedException because AddSynonym has
                        // already rolled back and wrapped its own failure.
                        trans.Rollback();
                        throw new SynonymSetNotSavedException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Update(List<SynonymSet> data)
        {
            // Each set is saved in its own transaction. A failure stops the loop, and sets saved
            // before it remain saved.
            foreach (var set in data)
            {
                Update(set);
            }
        }

        /// <summary>
        /// Adds a synonym set.
        /// </summary>
        /// <param name="data">The data.</param>
        public SynonymSet Add(SynonymSet data)
        {
            return AddSynonym(data);
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The data</returns>
        public List<SynonymSet> Add(List<SynonymSet> data)
        {
            foreach (var set in data)
            {
                Add(set);
            }

            // The same list is returned; each set's Id and term Ids have been assigned in place.
            return data;
        }

        /// <summary>
        /// Deletes a synonym set.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="languageId">the language id</param>
        public void Delete(Guid id, int languageId)
        {
            // this calls another fn, because the bool is nto exposed in the interface.  THis is useful when we are doing a sync.
            DeleteSynonymSet(id, languageId, true);
        }

        /// <summary>
        /// Syncs the data with the find server.
        /// </summary>
        public void Sync()
        {
            // wipe out all find synonyms, and keep track of the synonym sets
            DeleteAllFindSynonyms();
            // -1 selects every language. The Find synonyms were all deleted just before, so every
            // set is re-added and gets new Find ids.
            var synonymSets = GetList(-1);
            AddSynonymsToDB(synonymSets);
        }
        #endregion

       
        /// <summary>
        /// Verifies no duplicate synonym.
        /// </summary>
        /// <param name="data">The data.</param>
        private void VerifyNoDuplicates(SynonymSet data)
        {
            bool error = false;

            // we check all of the terms in the dataset too, in case the user entered in a duplicate term, that would cause an issue.
            // verify it is not duplicated within itself
            foreach (var term in data.Terms)
            {
                // All problems are collected and a single DuplicateSynonymException is thrown at
                // the end.
                if (data.Terms.Count(t => term.Equals(t)) > 1)
                {
                    // the set contains a duplicate term
                    error = true;
                }
            }

            // verify it is not duplicated within another set.  
            var synSets = GetList(data.LanguageId);

            foreach (var synSet in synSets)
            {
                // if the setId is the same we dont need to check it. 
                if (synSet.Id == data.Id)
                {
                    // Skipping the set's own stored version lets an update keep its existing
                    // terms.
                    continue;
                }

                // look for a term in the list that we are saving that is already there in another set.  this includes base terms
                foreach (var term in synSet.Terms)
                {
                    
                    if (data.Terms.Find(t => term.Equals(t)) != null)
                    {
                        
                        error = true;
                    }
                }
            }

            if (error)
            {
                throw new DuplicateSynonymException();
            }
        }

        /// <summary>
        /// Adds a term to the synonym set.
        /// </summary>
        /// <param name="setId">The set id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="termId">The term id.</param>
        /// <param name="term">The term.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="customId"></param>
        private void AddTerm(Guid setId, int languageId, Guid termId, string term, SqlTransaction transaction, string customId)
        {
            using (SqlCommand cmd = new SqlCommand(ProcAddSynonym, transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("@SetId", SqlDbType.UniqueIdentifier)).Value = setId;
                cmd.Parameters.Add(new SqlParameter("@LanguageId", SqlDbType.Int)).Value = languageId;
                cmd.Parameters.Add(new SqlParameter("@TermId", SqlDbType.UniqueIdentifier)).Value = termId;
                // The term is stored trimmed and lower-cased, but comparisons in AddTerms use the
                // text as passed in.
                cmd.Parameters.Add(new SqlParameter("@Term", SqlDbType.NVarChar)).Value = term.Trim().ToLowerInvariant();
                cmd.Parameters.Add(new SqlParameter("@CustomId", SqlDbType.NVarChar)).Value = customId.Trim();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the term.
        /// </summary>
        /// <param name="termId">The term id.</param>
        /// <param name="transaction">The transaction.</param>
        private void DeleteTerm(Guid termId, SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand(ProcDeleteSynonym, transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("@TermId", SqlDbType.UniqueIdentifier)).Value = termId;
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Adds the terms to the DB as well as Find server.
        /// </summary>
        /// <param name="epiBaseTerm">The epi base term.</param>
        /// <param name="termsToAdd">The terms to add.</param>
        /// <param name="data">The data.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="client">The client.</param>
        private void AddTerms(EpiSynonymSetTerm epiBaseTerm, List<SynonymSetTerm> termsToAdd, SynonymSet data, SqlTransaction transaction, IClient client)
        {
            // The site language is matched to a Find language through BrowserCode and FieldSuffix.
            // When nothing matches, the synonyms apply to Language.All.
            var language = new SiteAPI().GetLanguageById(data.LanguageId);
            
            Language epiLanguage = null;
            if (language != null)
            {
                epiLanguage = Language.GetAll().FirstOrDefault(o => o.FieldSuffix == language.BrowserCode);
            }

            if (epiLanguage == null)
            {
                epiLanguage = Language.All;
            }

            var addTermResponse = new List<EpiSynonymSetTerm>();
            // for each of the terms to add that are not the base term, add it to the find server, and add it to our epi class
            foreach (var term in  termsToAdd.Where(term => term.Term != epiBaseTerm.Term))
            {
                AddSynonymResult result = client.Optimizations().Synonyms().Add(new Synonym(epiBaseTerm.Term, term.Term, true), epiLanguage);
                {
                    // Only "ok" results are recorded. A term with no entry makes First below
                    // throw, which rolls the transaction back.
                    if (result.Status == "ok")
                    {
                        epiBaseTerm.CustomIds.Add(result.Id);
                        addTermResponse.Add(new EpiSynonymSetTerm()
                        {
                            Term = term.Term,
                            CustomIds = new List<string>() { result.Id }
                        });
                    }
                }
            }
            // Terms whose text equals the base term match this entry below and are stored with the
            // base term's full id list.
            addTermResponse.Add(epiBaseTerm);
            foreach (var term in termsToAdd)
            {
                // Every inserted row gets a new TermId, including the base term, and this
                // overwrites the Id on the caller's term objects.
                term.Id = Guid.NewGuid();
                var customIdForTerm = addTermResponse.First(o => o.Term == term.Term);

                // Insert each term into the database
                AddTerm(data.Id, data.LanguageId, term.Id, term.Term, transaction, customIdForTerm.CustomIds.JoinStrings(","));
            }



        }


        /// <summary>
        /// Adds the synonym set including adding the terms to the find server.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        private SynonymSet AddSynonym(SynonymSet data, SqlConnection connection = null, SqlTransaction transaction = null)
        {
            //insert into the find server, get the custom id, insert into the db

            // a caller that hands in its transaction has checked the set before it changed the table
            if (transaction == null)
            {
                // When a transaction is passed in, the caller is expected to have verified the set
                // before deleting its old rows.
                VerifyNoDuplicates(data);
            }

            // if the set id is zero then this is a new set
            if (data.Id == Guid.Empty)
            {
                // A set with an empty Id gets its new Id before anything is written, so its rows
                // and the returned data share that Id.
                data.Id = Guid.NewGuid();
            }

            var client = Client.CreateFromConfig();

            try
            {
                if (connection == null)
                {
                    connection = new SqlConnection(ConnectionString);
                    connection.Open();
                }
                if (transaction == null)
                {
                    transaction = connection.BeginTransaction();
                }

                // first item becomes the base term
                var baseTerm = data.Terms.First();

                var epiBaseTerm = new EpiSynonymSetTerm()
                {
                    Term = baseTerm.Term,
                    CustomIds = new List<string>()
                };

                AddTerms(epiBaseTerm, data.Terms, data, transaction, client);

                // Commits even a transaction passed in by the caller, so callers must not commit
                // again.
                transaction.Commit();
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                throw new SynonymSetNotSavedException(e);
            }
            finally
            {
                // Also closes a connection passed in by the caller, which ends that caller's use
                // of it.
                connection?.Close();
            }
            return data;
        }

        /// <summary>
        /// Deletes all find synonyms.
        /// </summary>
        private void DeleteAllFindSynonyms()
        {
            var client = Client.CreateFromConfig();

            // get a list of all synonyms
            var synonyms = client.Optimizations().Synonyms().List(int.MaxValue, 0, null).Hits;
            foreach (Synonym synonym in synonyms)
            {
                // delete each synonym
                client.Optimizations().Synonyms().Delete(synonym.Id);
            }
                      
        }

        /// <summary>
        /// Adds the synonyms to Database again, each set in one transaction with the deletion of its old rows.
        /// </summary>
        /// <param name="synonymSets">The synonym sets.</param>
        private void AddSynonymsToDB(List<SynonymSet> synonymSets)
        {
            foreach (SynonymSet synonymSet in synonymSets)
            {
                // Verified here because AddSynonym skips the check when it receives a transaction.
                VerifyNoDuplicates(synonymSet);
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    // Not disposed here; AddSynonym commits or rolls it back and closes the
                    // connection.
                    SqlTransaction trans = conn.BeginTransaction();
                    // The set keeps its Id, so its old rows are removed by term id and reinserted
                    // with new term ids.
                    synonymSet.Terms.ForEach(term => DeleteTerm(term.Id, trans));
                    AddSynonym(synonymSet, conn, trans);
                }
            }
        }

        /// <summary>
        /// Deletes the synonym set.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="isDeleteInFindServer">if set to <c>true</c> [is delete in find server].</param>
        public void DeleteSynonymSet(Guid id, int languageId, bool isDeleteInFindServer)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // get the synset
                        var synSet = GetItem(id);
                        
                        if (synSet == null)
                        {
                            // Thrown inside the try, so callers see it wrapped as
                            // SynonymSetNotSavedException.
                            throw new Exception("Synonym not found");
                        }
                        var client = Client.CreateFromConfig();

                        // get the base term
                        var baseTerm = synSet.Terms.FirstOrDefault(term => ((EpiSynonymSetTerm)term).CustomIds.Count > 1) ?? synSet.Terms.First();

                        // With false, only the table rows are removed and the Find synonyms stay
                        // in place.
                        if (isDeleteInFindServer)
                        {
                            // for each of the custom ids, delete them from the find server
                            foreach (var customId in ((EpiSynonymSetTerm)baseTerm).CustomIds)
                            {
                                client.Optimizations().Synonyms().Delete(customId);
                            }   
                        }
                        using (SqlCommand cmd = new SqlCommand(ProcDeleteSynonymSet, conn, trans))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Add(new SqlParameter("@SetId", SqlDbType.UniqueIdentifier)).Value = id;
                            cmd.ExecuteNonQuery();
                        }

                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new SynonymSetNotSavedException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// CustomIds are the Find synonym ids for a term, stored comma-joined in the CustomId
        /// column. The base term holds the ids of all pairs in its set.
        /// </summary>
        private class EpiSynonymSetTerm : SynonymSetTerm
        {
            public List<string> CustomIds { get; set;}
        }
    }

}
