/*
 * Maps between the Modules enum, executable file names and module display names. GetExeFileName
 * switches from a module to its executable name. GetModule and TryGetModule resolve a display name
 * case-insensitively through a dictionary rebuilt on each call. GetModuleByLegacyName resolves
 * older lowercase names through a fixed case-insensitive table covering four modules.
 */
using System;
using System.Collections.Generic;

namespace QuareFen.Modules
{
    /// <summary>
    /// Members take the default values 0 to 6 in listed order, so Documents is 0 and is also
    /// default(Modules), the value TryGetModule reports on failure.
    /// </summary>
    public enum Modules
    {
        Documents,
        Sheets,
        Slides,
        Pdf,
        PdfExtra,
        Mail,
        Drive
    }
    /// <summary>
    /// This class defines all current office suite applications
    /// display names, executable file names and corresponding modules
    /// </summary>
    public class OfficeSuiteApplications
    {
        public const string DocumentsExe = "MobiDocs.exe";
        public const string PDFExe = "MobiPDFViewer.exe";
        public const string PDFExtraExe = "MobiPDF.exe";
        public const string SheetsExe = "MobiSheets.exe";
        public const string SlidesExe = "MobiSlides.exe";
        public const string MailExe = "MobiMail.exe";
        public const string DriveExe = "MobiDrive.exe";

        /// <summary>
        /// Only this display name is public; the others are private and used only by the
        /// name-to-module dictionary.
        /// </summary>
        public const string DocumentsName = "MobiDocs";
        private const string PDFName = "MobiPDFViewer";
        private const string PDFExtraName = "MobiPDF";
        private const string PDFExtraDocumentName = "MobiPDFDocument";
        private const string SheetsName = "MobiSheets";
        private const string SlidesName = "MobiSlides";
        private const string MailName = "MobiMail";
        private const string DriveName = "MobiDrive";

        /// <summary>
        /// Returns null for any value outside the seven members, such as (Modules)7, because the
        /// switch falls through to default.
        /// </summary>
        public static string GetExeFileName(Modules module)
        {
            switch (module)
            {
                case Modules.Documents:
                    return DocumentsExe;
                case Modules.Sheets:
                    return SheetsExe;
                case Modules.Slides:
                    return SlidesExe;
                case Modules.Pdf:
                    return PDFExe;
                case Modules.PdfExtra:
                    return PDFExtraExe;
                case Modules.Mail:
                    return MailExe;
                case Modules.Drive:
                    return DriveExe;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The input is lowercased before lookup, so DocumentsName in any casing returns Documents.
        /// A null name throws NullReferenceException from ToLower, and an unknown name throws
        /// ArgumentException.
        /// </summary>
        public Modules GetModule(string moduleName)
        {
            Modules result;

            if (GetModuleNameToEnumDictionary().TryGetValue(moduleName.ToLower(), out result))
            {
                return result;
            }

            throw new ArgumentException($"Not supported module name: '{moduleName}'", nameof(moduleName));
        }

        /// <summary>
        /// OrdinalIgnoreCase lets PDF or Pdf match the pdf entry; PdfExtra, Mail and Drive have no
        /// legacy name.
        /// </summary>
        private static readonly Dictionary<string, Modules> legacyModuleMapping = new(StringComparer.OrdinalIgnoreCase)
        {
            ["documents"] = Modules.Documents,
            ["sheets"] = Modules.Sheets,
            ["slides"] = Modules.Slides,
            ["pdf"] = Modules.Pdf,
        };

        public Modules GetModuleByLegacyName(string moduleName)
        {
            if (legacyModuleMapping.TryGetValue(moduleName, out var result))
            {
                return result;
            }

            throw new ArgumentException($"Not supported module name: '{moduleName}'", nameof(moduleName));
        }

        /// <summary>
        /// Catching every exception turns both unknown and null names into false. The out parameter
        /// must still be assigned, so the catch sets Documents, a value callers should ignore when
        /// false is returned.
        /// </summary>
        public bool TryGetModule(string moduleName, out Modules module)
        {
            bool result = false;
            try
            {
                module = GetModule(moduleName);
                result = true;
            }
            catch (Exception)
            {
                module = Modules.Documents;
            }

            return result;
        }

        /// <summary>
        /// Two keys, from PDFExtraName and PDFExtraDocumentName, both map to PdfExtra, so reversing
        /// this dictionary would not be one-to-one.
        /// </summary>
        private IDictionary<string, Modules> GetModuleNameToEnumDictionary()
        {
            return new Dictionary<string, Modules>()
                {
                    {DocumentsName.ToLower(), Modules.Documents},
                    {PDFName.ToLower(), Modules.Pdf},
                    {PDFExtraName.ToLower(), Modules.PdfExtra},
                    {PDFExtraDocumentName.ToLower(), Modules.PdfExtra},
                    {SheetsName.ToLower(), Modules.Sheets},
                    {SlidesName.ToLower(), Modules.Slides},
                    {MailName.ToLower(), Modules.Mail},
                    {DriveName.ToLower(), Modules.Drive}
                };
        }
    }
}
