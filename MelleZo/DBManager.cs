/*
 * Keeps the list of tracked files in a local SQLite database with one table, fileList, whose
 * columns mirror InterialFile's fields. init creates the database file and table only when the
 * file is missing, so it must run before add, getFileList or removeFile. Each operation opens its
 * own connection to the same path, runs one statement and closes it. Rows are matched by the
 * lowercased guid and written through named parameters from getParameters. getFileList rebuilds
 * InterialFile objects from string values and returns only those whose checkIfExist passes.
 */
using MelleZo;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;
using System.Security.Cryptography;
using FCPLibrary;

namespace MelleZo {
    class DBManager {
        /// <summary>
        /// File name passed to PathManager.dbPath, which gives the full path used by every
        /// connection string here.
        /// </summary>
        private const string dbName = "dbFiles.sqlite";
        /// <summary>
        /// These column names are used by the create, insert, select and delete statements alike.
        /// An existing database keeps its schema, so the spellings must stay exactly as they are.
        /// </summary>
        private const string f_guid = "f_guid";
        private const string f_oPath = "f_oPath";
        private const string f_status = "f_status";
        private const string f_trasnslationID = "f_trasnslationID";
        private const string f_tName = "f_tName";
        private const string f_oName = "f_oName";
        private const string f_dateCreate = "f_dateCreate";
        private const string f_dateModify = "f_dateModify";
        /// <summary>
        /// Created eagerly, and no shown code sets it back to null, so getInstance returns this
        /// same object.
        /// </summary>
        private static DBManager _instance = new DBManager();

        public static DBManager getInstance() {
            if (_instance == null)
                _instance = new DBManager();
            return _instance;
        }

        private DBManager() {
        }

        /// <summary>
        /// Only checks that the file exists. An existing file is used as it is, with no check for
        /// the table.
        /// </summary>
        public void init() {
            if ( System.IO.File.Exists(PathManager.dbPath(dbName)) ) {
            } else {
                createDB();
            }
        }

        public void createDB() {
            SQLiteConnection.CreateFile(PathManager.dbPath(dbName));
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + PathManager.dbPath(dbName) + ";Version=3;");

            cnn.Open();
            StringBuilder query = new StringBuilder();
            // SQLite does not enforce varchar lengths, and the dates are stored as text. There is
            // no key or unique constraint, so the same guid can be stored more than once.
            query.Append("create table fileList (");
            query.Append(f_guid);
            query.Append(" varchar(32), ");
            query.Append(f_oPath);
            query.Append(" varchar(255), ");
            query.Append(f_status);
            query.Append(" int, ");
            query.Append(f_trasnslationID);
            query.Append(" int, ");
            query.Append(f_oName);
            query.Append(" varchar(150), ");
            query.Append(f_tName);
            query.Append(" varchar(150), ");
            query.Append(f_dateCreate);
            query.Append(" varchar(32), ");
            query.Append(f_dateModify);
            query.Append(" varchar(32))");

            SQLiteCommand commandFileList = new SQLiteCommand(query.ToString(), cnn);
            commandFileList.ExecuteNonQuery();

            cnn.Close();
        }

        /// <summary>
        /// Parameter names must match the placeholders in add. The guid is lowercased here and in
        /// removeFile, so deletes match rows whatever the caller's case. The translator ID is
        /// stored as its number from toNumber.
        /// </summary>
        private List<SQLiteParameter> getParameters(InterialFile file) {
            List<SQLiteParameter> lstParams = new List<SQLiteParameter>();

            SQLiteParameter paramID = new SQLiteParameter();
            paramID.ParameterName = "@p_guid";
            paramID.Value = file.getGuid().ToLower();
            lstParams.Add(paramID);

            SQLiteParameter paramPath = new SQLiteParameter();
            paramPath.ParameterName = "@p_oPath";
            paramPath.Value = file.getOriginalPath();
            lstParams.Add(paramPath);

            SQLiteParameter paramStatus = new SQLiteParameter();
            paramStatus.ParameterName = "@p_status";
            paramStatus.Value = file.getStatus();
            lstParams.Add(paramStatus);

            SQLiteParameter paramTransID = new SQLiteParameter();
            paramTransID.ParameterName = "@p_trasnslationID";
            paramTransID.Value = file.getTranslatorID().toNumber();
            lstParams.Add(paramTransID);

            SQLiteParameter paramOID = new SQLiteParameter();
            paramOID.ParameterName = "@p_oName";
            paramOID.Value = file.Name;
            lstParams.Add(paramOID);

            SQLiteParameter paramTName = new SQLiteParameter();
            paramTName.ParameterName = "@p_tName";
            paramTName.Value = file.getTranslatedName();
            lstParams.Add(paramTName);

            SQLiteParameter paramDateCreate = new SQLiteParameter();
            paramDateCreate.ParameterName = "@p_dateCreate";
            paramDateCreate.Value = file.GetCreatedDate();
            lstParams.Add(paramDateCreate);

            SQLiteParameter paramDateModify = new SQLiteParameter();
            paramDateModify.ParameterName = "@p_dateModify";
            paramDateModify.Value = file.GetModificationDate();
            lstParams.Add(paramDateModify);

            return lstParams;
        }

        /// <summary>
        /// Inserts one row per call without checking whether the guid is already present.
        /// </summary>
        public void add(InterialFile file) {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + PathManager.dbPath(dbName) + ";Version=3;");
            cnn.Open();

            StringBuilder query = new StringBuilder();
            query.Append("insert into fileList (");
            query.Append(f_guid);
            query.Append(", ");
            query.Append(f_oPath);
            query.Append(", ");
            query.Append(f_status);
            query.Append(", ");
            query.Append(f_trasnslationID);
            query.Append(", ");
            query.Append(f_oName);
            query.Append(", ");
            query.Append(f_tName);
            query.Append(", ");
            query.Append(f_dateCreate);
            query.Append(", ");
            query.Append(f_dateModify);
            query.Append(") values ( @p_guid, @p_oPath, @p_status, @p_trasnslationID, @p_oName,@p_tName, @p_dateCreate, @p_dateModify)");


            SQLiteCommand command = new SQLiteCommand(query.ToString(), cnn);
            List<SQLiteParameter> lstParams = getParameters(file);
            command.Parameters.AddRange(lstParams.ToArray());
            command.ExecuteNonQuery();
            cnn.Close();
        }

        /// <summary>
        /// Each column is read back with ToString and passed as a string to InterialFile. An empty
        /// table gives an empty list.
        /// </summary>
        public List<InterialFile> getFileList() {
            using SQLiteConnection cnn = new SQLiteConnection("Data Source=" + PathManager.dbPath(dbName) + ";Version=3;");
            cnn.Open();

            using SQLiteCommand command = new SQLiteCommand("select * from fileList", cnn);
            using SQLiteDataReader rs = command.ExecuteReader();
            List<InterialFile> tmp = new List<InterialFile>();

            while ( rs.Read() ) {
                InterialFile file = new InterialFile(rs[f_guid].ToString(), rs[f_oPath].ToString(), rs[f_status].ToString(), rs[f_trasnslationID].ToString(), rs[f_oName].ToString(), rs[f_tName].ToString(), rs[f_dateCreate].ToString(), rs[f_dateModify].ToString());
                // Rows whose file fails checkIfExist are left out of the result but stay in the
                // table.
                if ( file.checkIfExist() ) {
                    tmp.Add(file);
                        }
            }

            cnn.Close();
            return tmp;
        }

        /// <summary>
        /// Deletes every row with the lowercased guid. If nothing matches, nothing happens and no
        /// error is raised.
        /// </summary>
        public void removeFile(InterialFile file) {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + PathManager.dbPath(dbName) + ";Version=3;");
            cnn.Open();

            SQLiteCommand command = new SQLiteCommand("delete from fileList where f_guid = @p_guid", cnn);
            SQLiteParameter pGuid = new SQLiteParameter();
            pGuid.ParameterName = "@p_guid";
            pGuid.Value = file.getGuid().ToLower();
            command.Parameters.Add(pGuid);
            command.ExecuteNonQuery();
            cnn.Close();
        }

   
    }
}
