/*
 * Declares two authentication-mode enums and six pairs of interfaces, each pairing a wizard host
 * page with the pages it drives for audit, category, data-source, database, Exchange and retention
 * settings. Every page interface has the same four members, and a page receives its host only
 * through InitPage, so that call is the one route by which a page reaches the host's configuration
 * objects, shared ExtraInfo table, log file and error display. The hosts differ in what they
 * expose: the audit and database hosts also build connection strings, while the category host
 * keeps conditions and labels.
 */
using System;
using System.Web.UI;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

    //====================================================================================================
    public enum SqlAuthentication
    {
        /// <summary>
        /// SqlServer is fixed at 0 and the three Windows modes follow as 1 to 3; this type is the
        /// first parameter of both GetConnectionString declarations below.
        /// </summary>
        SqlServer = 0,
        WindowsProcess,
        WindowsImpersonation,
        WindowsCredentials
    }

    //====================================================================================================
    public enum FSAuthentication
    {
        /// <summary>
        /// FSAuthentication reuses the names WindowsProcess and WindowsCredentials but is a
        /// separate type, so its values are 0 and 1 rather than the 1 and 3 they have in
        /// SqlAuthentication.
        /// </summary>
        WindowsProcess = 0,
        WindowsCredentials
    }

    //====================================================================================================
    public interface IAuditHostPage
    {
        Config SqlConfigArchive { get; set; }
        Config SqlConfigBrowse { get; set; }
        /// <summary>
        /// ExtraInfo is get-only: pages cannot replace the table, but they can add and read entries
        /// in the one instance the host exposes.
        /// </summary>
        Hashtable ExtraInfo { get; }
        BradaTro.CS.AuditDatabase DatabaseConfig { get; set; }
        BradaTro.Store.Management StoreManagement { get; }
        Store.Audit.AuditType AuditType { get; }
        Store.Management.SchemaDetails SchemaDetails { get; set; }
        String LogFile { get; }
        BradaTro.CS.DatabaseType DbType { get; }
        Config SqlConfigDbo { get; set; }
        String SqlDbo { get; set; }
        bool TraceEnabled { get; set; }
        String GetConnectionString(SqlAuthentication authentication, string login, string password, bool noDb);
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
        /// <summary>
        /// The audit host's EnableButtons takes a third flag for the finish button, while the
        /// data-source and database hosts take only enabled and nextEnabled and expose
        /// FinishEnabled as a property instead.
        /// </summary>
        void EnableButtons(bool enabled, bool nextEnabled, bool finishEnabled);
    }//IAuditHostPage

    //====================================================================================================
    public interface IAuditWizardPage
    {
        /// <summary>
        /// InitPage is the only member that receives the host; DisplayPage, ValidatePage and
        /// PersistData take no arguments, so any host access they need depends on what InitPage was
        /// given.
        /// </summary>
        void InitPage(IAuditHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//IAuditWizardPage

    //====================================================================================================
    public interface ICategoryHostPage
    {
        BradaTro.CS.CategoryRule RuleConfig { get; set; }
        bool FinishEnabled { get; set; }
        bool MatchAll { get; set; }
        bool BodyMatchAll { get; set; }
        void AddCondition(BradaTro.CS.PropertyType property, BradaTro.CS.OperatorType operation, string value);
        /// <summary>
        /// GetConditions and ClearConditions take a PropertyType argument, whereas GetLabels and
        /// ClearLabels take none.
        /// </summary>
        List<BradaTro.CS.SimpleCondition> GetConditions(BradaTro.CS.PropertyType type);
        void ClearConditions(BradaTro.CS.PropertyType type);
        void AddLabel(BradaTro.CS.CategorizationLabel value);
        List<BradaTro.CS.CategorizationLabel> GetLabels();
        void ClearLabels();
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
        string DisplayName(string value);
        string DisplayKeyword(string value);
        /// <summary>
        /// IsValidEmail is also declared on the Exchange and retention hosts, so the same check
        /// appears on three host interfaces.
        /// </summary>
        bool IsValidEmail(string value);
    }//ICategoryHostPage

    //====================================================================================================
    public interface ICategoryWizardPage
    {
        void InitPage(ICategoryHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//ICategoryWizardPage

    //====================================================================================================
    public interface IDataSourcesHostPage
    {
        ExOleDbLocation ExOleDbConfig { get; set; }
        Hashtable ExtraInfo { get; }
        ImapLocation ImapConfig { get; set; }
        bool IsExchangeType { get; set; }
        /// <summary>
        /// IsExchangeType and IsExchangeTypeLocal are two independent read/write flags; the
        /// interface itself does not tie one to the other.
        /// </summary>
        bool IsExchangeTypeLocal { get; set; }
        BradaTro.CS.Location LocationConfig { get; set; }
        bool FinishEnabled { get; set; }
        String LogFile { get; }
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
        void EnableButtons(bool enabled, bool nextEnabled);
    }//IDataSourcesHostPage

    //====================================================================================================
    public interface IDataSourcesWizardPage
    {
        void InitPage(IDataSourcesHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//IDataSourcesWizardPage

    //====================================================================================================
    public interface IDatabaseHostPage
    {
        Config SqlConfigArchive { get; set; }
        Config SqlConfigBrowse { get; set; }
        Hashtable ExtraInfo { get; }
        BradaTro.CS.Database DatabaseConfig { get; set; }
        bool FinishEnabled { get; set; }
        String LogFile { get; }
        BradaTro.CS.DatabaseType DbType { get; }
        Config SqlConfigDbo { get; set; }
        Store.Management.SchemaDetails SchemaDetails { get; set; }
        BradaTro.Store.Management StoreManagement { get; }
        BradaTro.CS.IndexData IndexConfig { get; set; }
        String SqlDbo { get; set; }
        List<AuditData> AuditData { get; set; }
        string GetConnectionString(SqlAuthentication authentication, string login, string password, bool noDb);
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
        void EnableButtons(bool enabled, bool nextEnabled);
    }//IDatabaseHostPage

    //====================================================================================================
    public interface IDatabaseWizardPage
    {
        void InitPage(IDatabaseHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//IDatabaseWizardPage

    //====================================================================================================
    public interface IExchangeHostPage
    {
        Hashtable ExtraInfo { get; }
        BradaTro.CS.FolderRule RuleConfig { get; set; }
        bool FinishEnabled { get; set; }
        bool IsNew { get; set; }
        String LogFile { get; }
        bool IsValidEmail(string value);
        /// <summary>
        /// Folder rules held in the polling settings are reached through this helper's
        /// GetFolderRules, UpdateFolderRule and DeleteFolderRule methods.
        /// </summary>
        ExchangeHelper ExchangeHelper { get; }
        //=====================================
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
    }//IExchangeHostPage

    //====================================================================================================
    public interface IExchangeWizardPage
    {
        void InitPage(IExchangeHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//IExchangeWizardPage

	//====================================================================================================
    public interface IRetentionHostPage
    {
        BradaTro.CS.Rule RuleConfig { get; set; }
        Hashtable ExtraInfo { get; }
        bool FinishEnabled { get; set; }
        bool MatchAll { get; set; }
        bool BodyMatchAll { get; set; }
        void ShowErrorMessage(String msg);
        void HideErrorMessage();
        bool IsValidEmail(string value);
        /// <summary>
        /// The retention host likewise exposes a read-only helper object, alongside its rule
        /// configuration and match flags.
        /// </summary>
        RetentionBL RetentionHelper { get; }
    }//IRetentionHostPage

    //====================================================================================================
    public interface IRetentionWizardPage
    {
        void InitPage(IRetentionHostPage host);
        void DisplayPage();
        bool ValidatePage();
        void PersistData();
    }//IRetentionWizardPage
