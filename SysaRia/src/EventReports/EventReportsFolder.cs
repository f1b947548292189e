/*
 * Prepares a per-user folder for reports under the local application data directory. It fills the
 * ReportExtras subfolder with a schema, six status images, a stylesheet and an XSLT transform, all
 * copied from resources embedded in the assembly. InitFolder must be called before ReportsFolder
 * is read, because until then the path is empty. The copy runs only while status_0.png is missing
 * from ReportExtras, so later calls just set the path.
 */
using System;
using System.IO;

namespace SysaRia.EventReports
{
    public class EventReportsFolder
    {
        string m_szReportFolderPath = "";
        
        public string ReportsFolder
        {
            get
            {
                return m_szReportFolderPath;
            }
        }

        public void InitFolder()
        {
            string szCommonAppData =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            m_szReportFolderPath = Path.Combine(
                szCommonAppData, "TelroLin\\ObnoTra Server\\Reports");

            SetupReportFolder();
        }

        /// <summary>
        /// Uses status_0.png as a marker: if it exists, all resources are taken as written and
        /// nothing is copied; CreateDirectory does nothing for folders that already exist.
        /// </summary>
        private void SetupReportFolder()
        {
            // Test for a written resource file to prevent setting up of folders each time
            if (!File.Exists(Path.Combine(m_szReportFolderPath, "ReportExtras\\status_0.png")))
            {
                // Setup folders
                Directory.CreateDirectory(m_szReportFolderPath);

                Directory.CreateDirectory(Path.Combine(
                    m_szReportFolderPath, "ReportExtras"));

                // Write out resource files
                WriteResource("LANBakLogFile.xsd");
                WriteResource("status_0.png");
                WriteResource("status_1.png");
                WriteResource("status_2.png");
                WriteResource("status_3.png");
                WriteResource("status_4.png");
                WriteResource("status_5.png");
                WriteResource("style.css");
                WriteResource("XSLTReportTransform-HTML.xslt");
            }
        }

        private void WriteResource(string szResName)
        {
            //
            // Get the Stream object from the manifest.
            //
            System.Reflection.Assembly asm =
                System.Reflection.Assembly.GetExecutingAssembly();

            System.IO.Stream myStreamReader = null;
            FileStream FM = null;
            BinaryWriter BW = null;
            
            try
            {
                // Resources are looked up as "SysaRia.ReportExtras." followed by the file name, so
                // each name passed in must complete the embedded resource's full name exactly.
                myStreamReader = 
                    asm.GetManifestResourceStream("SysaRia.ReportExtras." + szResName);

                string szTemp = Path.Combine(m_szReportFolderPath,
                   "ReportExtras\\" + szResName);

                // CreateNew fails when the file already exists, and the catch below swallows that
                // error, so existing files are never overwritten.
                FM = System.IO.File.Open(szTemp, FileMode.CreateNew);
                BW = new System.IO.BinaryWriter(FM);

                byte[] cbuffer = new byte[4096];

                int iReadBytes = 0;
                
                // Copies in chunks of up to 4096 bytes until Read returns 0; a 10000-byte image
                // takes reads of 4096, 4096 and 1808 bytes.
                while ((iReadBytes = myStreamReader.Read(cbuffer, 0, 4096)) != 0)
                {
                    BW.Write(cbuffer, 0, iReadBytes);
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // The writer is closed before the file stream it wraps, then the resource stream;
                // each is checked for null because a failure can end the try before it is created.
                if (BW != null)
                {
                    BW.Close();
                }

                if (FM != null)
                {
                    FM.Close();
                }

                if (myStreamReader != null)
                {
                    myStreamReader.Close();
                }
            }

        }
    }
}
