/*
 * Holds string constants for analytics: click sources, referrer tags, composite-format patterns
 * for dialog types, labels and event parameter keys. No member runs code. The string values are
 * what callers pass on, so renaming an identifier leaves the output unchanged, while editing a
 * value changes every use.
 */
namespace QuareFen.Modules.Analytics
{
    /// <summary>
    /// Values mix styles, some spaced and title-cased, others joined words, and several differ from
    /// their identifiers, so search and compare by the exact value, not the name.
    /// </summary>
    public static class ClickedBySource
    {
        public const string CLICKED_BY_Toolbar_button = "Toolbar Button"; 
        public const string CLICKED_BY_Automatic = "Automatic"; 
        public const string CLICKED_BY_WelcomeDialog = "WelcomeDialog"; 
        public const string CLICKED_BY_Print = "Print"; 
        public const string CLICKED_BY_GoPremiumExpired = "GoPremiumExpired"; 
        public const string CLICKED_BY_FileMenuAccount = "Account"; 
        /// <summary>
        /// This value differs from CLICKED_BY_FileMenu only by the space, File Menu against
        /// FileMenu, so the two stay distinct sources; the identifier mentions Upgrade but the
        /// value does not.
        /// </summary>
        public const string CLICKED_BY_FileMenuUpgrade = "File Menu"; 
        public const string CLICKED_BY_FileMenuAbout = "About"; 
        public const string CLICKED_BY_TitleBar = "TitleBar"; 
        public const string CLICKED_BY_AppStart = "App Start"; 
        /// <summary>
        /// Each export target has a plain value and a OneOff value formed by appending OneOff, such
        /// as ExportPDFToWord and ExportPDFToWordOneOff; keep the three pairs parallel when
        /// editing.
        /// </summary>
        public const string CLICKED_BY_ExportPDFToWord = "ExportPDFToWord"; 
        public const string CLICKED_BY_ExportPDFToExcel = "ExportPDFToExcel"; 
        public const string CLICKED_BY_ExportPDFToEPub = "ExportPDFToEPub";
        public const string CLICKED_BY_ExportPDFToWordOneOff = "ExportPDFToWordOneOff";
        public const string CLICKED_BY_ExportPDFToExcelOneOff = "ExportPDFToExcelOneOff";
        public const string CLICKED_BY_ExportPDFToEPubOneOff = "ExportPDFToEPubOneOff";
        public const string CLICKED_BY_FileMenu = "FileMenu"; 
        public const string CLICKED_BY_ManageAccount = "ManageAccount";
        public const string CLICKED_BY_RemoveWatermark = "RemoveWatermark";
        public const string CLICKED_BY_EditPDFDocument = "EditPDFDocument";
        public const string CLICKED_BY_GoPremiumDialog = "GoPremiumDialog";
        public const string CLICKED_BY_InsertOnlinePicture = "InsertOnlinePicture";
        public const string CLICKED_BY_UpSwellMandatoryKeySubscriptionDialog = "UpSwellMandatoryKeySubscriptionDialog";
        public const string CLICKED_BY_UpSwellMandatoryLogin = "UpSwellMandatoryLogin";
        public const string CLICKED_BY_ProtectDocument = "ProtectDocument";
        public const string CLICKED_BY_TrackChanges = "TrackChanges";
        public const string CLICKED_BY_ChangeTheme = "ChangeTheme"; 
        public const string CLICKED_BY_PaintFormater = "PaintFormater"; 
        public const string CLICKED_BY_MSDrive = "MSDrive"; 
        public const string CLICKED_BY_ActivateWithKeyDialog = "ActivateWithKeyDialog";
        public const string CLICKED_BY_EDITPDFBUTTON = "EditPdfButton"; 
        public const string CLICKED_BY_CREATEWITHPDFEXTRABUTTON = "CreateWithPdfExtraButton"; 
        public const string CLICKED_BY_AUTO_ACTIVATION = "AutoActivation"; 
        public const string CLICKED_BY_AGITATION_BAR = "AgitationBar"; 
        /// <summary>
        /// The same text comes before the dot in DIALOG_TYPE_FORMAT_MULTIPLE_PLANS, so formatting
        /// that pattern with A1 yields MultiplePlansDialog.A1.
        /// </summary>
        public const string CLICKED_BY_MULTIPLE_PLANS_DIALOG = "MultiplePlansDialog"; 
        public const string CLICKED_BY_WELCOME_SCREEN = "WelcomeScreen"; 
        public const string CLICKED_BY_EXTEND_PREMIUM_DIALOG = "ExtendPremiumDialog"; 
        public const string CLICKED_BY_SyncIssues = "SyncIssues";
        public const string CLICKED_BY_Startup = "Startup";
        public const string CLICKED_BY_Status_bar = "Status bar"; 
        public const string CLICKED_BY_Options = "Options"; 
        public const string CLICKED_BY_FileMenuHome = "FileMenuHome"; 
        public const string CLICKED_BY_CUSTOM_PROMO_NOTIFICATION = "Custom promo notification";
        public const string CLICKED_BY_BLOCKING_PARTNER_DIALOG = "Blocking Partner Dialog";
        /// <summary>
        /// Identifier and value diverge here and in TrialBanderol below, so code that receives
        /// Homecard or Banderol traces back to these names.
        /// </summary>
        public const string CLICKED_BY_Monetization_Card = "Homecard"; 
        public const string CLICKED_BY_PremiumFeaturesDialog = "PremiumFeaturesDialog"; 
        public const string CLICKED_BY_TrialStartDialog = "TrialStartDialog";
        public const string CLICKED_BY_TrialBanderol = "Banderol"; 
        public const string CLICKED_BY_ViewModeBanderol = "ViewModeBanderol";
        public const string CLICKED_BY_TrialDialog = "TrialDialog";
    }

    /// <summary>
    /// Referrer tags share the PDF_Reader_ prefix and join words with underscores rather than
    /// spaces.
    /// </summary>
    public static class PdfReaderReferrer
    {
        public const string PDF_READER_GENERALDIALOGUE_REFERRER = "PDF_Reader_GeneralDialogue";
        public const string PDF_READER_PREMIUMDIALOGUE_REFERRER = "PDF_Reader_PremiumDialogue";
        public const string PDF_READER_BANNER_REFERRER = "PDF_Reader_Banner";
    }

    /// <summary>
    /// Each pattern is a composite format string whose {0} and {1} are filled by string.Format;
    /// formatting DIALOG_TYPE_FORMAT_GO_PREMIUM with A1 gives Go Premium.A1, 13 characters, under
    /// the 30 noted below.
    /// </summary>
    public static class DialogTypeFormat
    {
        /*
         * Parameter dialog type must
         *    1) not contain '&' letter. It makes syslog error in Linux (rsyslog bug)
         *    2) not contain more then 30 letters. It causes fail when passing analytics logs to FireBase
         */
        public const string DIALOG_TYPE_FORMAT_PREMIUM_FEATURE = "Premium Feature.{0}";
        /// <summary>
        /// The fixed text Tip of the Day. is 15 characters, so the argument may add at most 15
        /// before the limit.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_TIP_OF_THE_DAY = "Tip of the Day.{0}"; 
        public const string DIALOG_TYPE_FORMAT_GO_PREMIUM = "Go Premium.{0}";
        /// <summary>
        /// The fixed text here is 17 characters, leaving room for 13 in the argument.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_GO_PREMIUM_TRIAL = "Go Premium Trial.{0}";
        /// <summary>
        /// The fixed text is 20 characters, so only 10 remain for the argument.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_MULTIPLE_PLANS = "MultiplePlansDialog.{0}";
        /// <summary>
        /// With two placeholders, the fixed text, WinbackDialog. plus the second dot, is 15
        /// characters, so both arguments together may add at most 15; the banderol pattern below
        /// has 17 fixed, leaving 13.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_WINBACK = "WinbackDialog.{0}.{1}";
        public const string BANDEROL_TYPE_FORMAT_WINBACK = "WinbackBanderol.{0}.{1}";
        /// <summary>
        /// The fixed text is 17 characters, leaving 13 for the argument.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_CROSS_OFFER_DIALOG = "CrossOfferDialog.{0}";
        /// <summary>
        /// The fixed text is 15 characters, leaving 15 for the argument.
        /// </summary>
        public const string DIALOG_TYPE_FORMAT_PERSONAL_PROMO = "Personal Promo.{0}"; 
    }

    /// <summary>
    /// Labels are mostly spaced phrases; the last constant breaks the pattern with no LABEL_ prefix
    /// and a short lowercase value containing an underscore.
    /// </summary>
    public static class AnalyticsLabel{
        public const string LABEL_PDF_EXTRA_BANNER = "PDF Extra banner"; 
        public const string LABEL_EDIT_PDF_BUTTON = "Edit PDF button"; 
        public const string LABEL_GENERAL_PDF_EXTRA_DIALOG = "General PDF Extra dialog"; 
        /// <summary>
        /// The value ends with a space, which belongs to the string and must be present in any
        /// exact comparison.
        /// </summary>
        public const string LABEL_CURRENT_PREMIUM_PDF_EXTRA_DIALOG = "Current Premium OS users dialog "; 
        public const string LABEL_WINBACK = "Winback";
        public const string LABEL_FREE_TRIAL = "FreeTrial"; 
        public const string LABEL_NO_TRIAL = "NoTrial";
        public const string LONG_TERM_FREE_USER_OFFER = "ltf_offer";
    }

    /// <summary>
    /// Every key here equals its identifier, all lowercase with underscores, so the key text can be
    /// read off the name; blank lines only group keys.
    /// </summary>
    public static class EventParameter
    {
        /// <summary>
        /// Because these are const, their values are copied into each assembly that uses them at
        /// compile time, so a changed key reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string page_title = "page_title"; 
        public const string page_location = "page_location"; 
        public const string page_referrer = "page_referrer"; 

        public const string from_version = "from_version"; 
        public const string to_version = "to_version"; 

        public const string device_id = "device_id"; 
        public const string days_after_first_open = "days_after_first_open"; 

        /// <summary>
        /// Keys must be kept character for character, because the string itself is the key and any
        /// edit yields a different one.
        /// </summary>
        public const string flow = "flow"; 
        public const string go_premium_source = "go_premium_source"; 
        public const string discount_code = "discount_code"; 
        public const string purchase_product = "purchase_product"; 
        public const string in_app_product_id = "in_app_product_id"; 
        public const string billing_period = "billing_period"; 
        public const string trial_period = "trial_period"; 
        public const string hint_type = "hint_type"; 
        public const string trigerred_by = "trigerred_by"; 
        public const string offer_type = "offer_type"; 
        public const string time_before_click = "time_before_click"; 
        public const string screen_name = "screen_name"; 
        public const string tracking_id = "tracking_id"; 

        public const string auto_update_enabled = "auto_update_enabled"; 
        public const string delta_file_found = "delta_file_found"; 
        public const string found_version = "found_version"; 
        public const string switch_to_manual = "switch_to_manual"; 

        public const string login_type = "login_type"; 

        public const string error_code = "error_code"; 

        public const string user_type = "user_type"; 
        public const string click_action = "click_action"; 
        public const string option = "option";
        public const string action = "action"; 
        public const string app = "app"; 
        public const string values = "values"; 
        public const string file_type = "file_type"; 
        public const string file_location = "file_location"; 
        public const string print_settings = "print_settings"; 
        public const string label = "label"; 
        public const string value = "value"; 
        public const string content_type = "content_type"; 
        public const string content_id = "content_id"; 
        public const string domain = "domain"; 
        public const string debug_mode = "debug_mode"; 
        public const string install_data_auto_generated = "install_data_auto_generated"; 
        public const string destination_url = "destination_url"; 
        public const string template_id = "template_id"; 
        public const string msi_app_detected = "msi_app_detected"; 
        public const string msi_app_redirect = "msi_app_redirect"; 
        public const string template_name = "template_name"; 
        public const string template_language = "template_language"; 
        public const string opened_zero_byte_file = "opened_zero_byte_file"; 
        /// <summary>
        /// No two keys in this class share a value, so each identifier stands for exactly one key.
        /// </summary>
        public const string type = "type"; 
    }
}
