/*
 * Loads, validates, queries and edits an XML policy document, with a table of typed property
 * definitions that checks each edited value. A derived class supplies the definitions through
 * CreatePolicyDef and the matching schema and default document as embedded resources named after
 * the policy. Text is validated against the schema before it goes into the shared XmlDocument, and
 * Init then binds the "x" namespace prefix that every later XPath query needs. Property edits are
 * checked as they happen through the property table's before-set event and written back by
 * CommitPropertyChanges. Each write stamps the LastModified element, and Compare orders two
 * policies by that stamp.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls;

namespace WelbeTix
{
    //*************************************************************************
    // Base class handles generic XML policy management.
    //*************************************************************************
    public abstract class PolicyManager
    {
        /// <summary>
        /// Static, so one definition array is shared by every instance of every derived manager.
        /// The loops in CheckValidPropertyAndValue, CommitPropertyChanges, UpdatePolicy and
        /// MergePolicy need it non-null.
        /// </summary>
        protected static Policy[] m_Properties;

        protected XmlDocument m_doc = new XmlDocument();
        /// <summary>
        /// Starts at 1970-01-01, so a policy with no LastModified element sorts before any stamped
        /// one in Compare.
        /// </summary>
        protected DateTime m_dtLastModified = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
        /// <summary>
        /// Null until Init runs; every query that uses the "x" prefix depends on it.
        /// </summary>
        protected XmlNamespaceManager m_nsmgr;
        protected string m_szPolicyName;
        protected bool m_bReadOnly = true;
        /// <summary>
        /// Schema text read from the embedded resource during construction and reused on every
        /// validation.
        /// </summary>
        private string m_szXSD;

        /// <summary>
        /// Kept as a field so ValidationCallback can report the line and position of the node being
        /// validated.
        /// </summary>
        private XmlTextReader m_validatingXMLReader = null;
        protected bool m_bModified = false;
        protected PropertyTable m_PropertyTable = new PropertyTable();
        protected DDSErrorLib.LBLogger m_log = new DDSErrorLib.LBLogger("Policy Manager");
        
        /// <summary>
        /// Called from the base constructor, so it runs before any derived constructor body.
        /// </summary>
        protected abstract void CreatePolicyDef();
        


		/// <summary>
		/// Order matters: definitions first, then the event hook, then the schema. LoadResources
		/// reads the parameter rather than the field.
		/// </summary>
		public PolicyManager( string szPolicyName, bool bReadOnly )
		{
            CreatePolicyDef();

            // Enable event trapping
            m_PropertyTable.m_eventBeforePropertySet += new BeforePropertySetEvent( OnBeforePropertySetEvent );

            m_szPolicyName = szPolicyName;
            m_bReadOnly = bReadOnly;
            LoadResources( szPolicyName );
		}

        /// <summary>
        /// Cancels the edit with NoSet when the value fails its policy's check, and shows the
        /// reason to the user. A null Value throws inside the try, so it is also reported and
        /// cancelled. The normalised string returned by the check is not kept here;
        /// CommitPropertyChanges computes it again.
        /// </summary>
        public virtual void OnBeforePropertySetEvent(Object sender, BeforePropertySetEventArgs e)
        {
            try
            {
                CheckValidPropertyAndValue(e.m_ePropertySpecEventArgs.Property.Name, e.m_ePropertySpecEventArgs.Value.ToString());
            }
            catch (Exception ex)
            {
                RadMessageBox.Show( ex.Message, "Property Edit", MessageBoxButtons.OK, RadMessageIcon.Error );
                e.NoSet = true;
            }

        }


        public bool Modified
        {
            get { return m_bModified; }
            set { m_bModified = value;  }
        }


        public bool Loaded
        {
            // Counts only text content, so a document made only of empty elements reports false.
            get { return m_doc.InnerText.Length > 0; }
        }

        // Checks a value to ensure that it confirms to the correct syntax for a particular property
        protected string CheckValidPropertyAndValue(string szKey, string szValue)
        {
            // Stays null when no definition has this key, and null is then returned.
            string szNewValue = null;

            for (int i = 0; i != m_Properties.Length; i++)
            {
                Policy policy = m_Properties[i];
                // IsKey is an exact, case-sensitive name match, and only the first matching
                // definition is used.
                if (policy.IsKey(szKey))
                {
                    szNewValue = policy.CheckType(szValue);
                    break;
                }
            }

            return szNewValue;
        }



        protected void CheckReadWrite()
        {
            // Guards every mutating method except the loaders, so a read-only manager can still be
            // loaded and queried.
            if (m_bReadOnly)
            {
                throw new InvalidOperationException("XML Policy is read-only!");
            }
        }

        private void LoadResources( string szPolicyName )
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // For a policy name "Foo" this looks up "WelbeTix.Foo.xsd". A missing resource gives a
            // null stream, which the StreamReader constructor rejects with ArgumentNullException.
            System.IO.Stream s = a.GetManifestResourceStream("WelbeTix." + szPolicyName + ".xsd");
            System.IO.StreamReader sr = new System.IO.StreamReader(s);
            m_szXSD = sr.ReadToEnd();
            sr.Close();
        }

        public void LoadFromFile( string szPathname )
        {
            StringBuilder sb = new StringBuilder();
            StreamReader fileReader = null;

            try
            {
                fileReader = new StreamReader( szPathname );
                // Rebuilds the text line by line with CRLF endings. An empty file still yields one
                // line break, which then fails XML parsing during validation.
                do
                {
                    sb.Append( fileReader.ReadLine() );
                    sb.Append( "\r\n" );
                }
                while( fileReader.Peek() != -1 );

                LoadFromString( sb.ToString() );
            }
            catch
            {
                throw;
            }
            finally
            {
                if( fileReader != null )
                    fileReader.Close();
            }
        }

        public void LoadFromString( string szXML )
        {
            StringReader stringReader = null;
            XmlTextReader xmlReader = null;

            try
            {
                // Reset the modified flag!
                m_bModified = false;

                stringReader = new StringReader( szXML );
                xmlReader = new XmlTextReader( stringReader );
                // A null resolver stops the reader from fetching external resources named in the
                // text.
                xmlReader.XmlResolver = null;

                // Validate either returns true or throws, so the body runs unless an exception is
                // raised. The text is parsed twice: once by the validator and once here into
                // m_doc.
                if( Validate( szXML ) != false )
                {
                    m_doc.Load( xmlReader );
                    Init();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if( xmlReader != null )
                    xmlReader.Close();
                if( stringReader != null )
                    stringReader.Close();
            }
        }


        protected void Init()
        {
            try
            {
                m_nsmgr = new XmlNamespaceManager( m_doc.NameTable );
                // Builds the namespace URI from the policy name, so the documents for each policy
                // type must use their own namespace.
                m_nsmgr.AddNamespace( "x", "http://www.ixranix.com/" + m_szPolicyName );

                XmlNode timestamp = m_doc.SelectSingleNode( "/x:" + m_szPolicyName + "/x:LastModified", m_nsmgr );
                // Parsed with the current culture. Without the element, the previous timestamp is
                // kept: the 1970 default or the value from an earlier load.
                if( timestamp != null ) m_dtLastModified = DateTime.Parse( timestamp.InnerText );
                PostLoadEvent();

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Hook for derived classes, run after every successful load once the namespace manager is
        /// ready.
        /// </summary>
        protected virtual void PostLoadEvent()
        {
        }

        protected bool Validate( string szXML )
        {
            bool bValid = false;
            XmlValidatingReader xmlValidatingReader = null;

            XmlSchemaCollection schema = new XmlSchemaCollection();
            System.Xml.Schema.ValidationEventHandler eventHandler = new System.Xml.Schema.ValidationEventHandler( ValidationCallback );

            StringReader stringXMLReader = new StringReader( szXML );
            m_validatingXMLReader = new XmlTextReader( stringXMLReader );
            m_validatingXMLReader.XmlResolver = null;

            StringReader stringXSDReader = new StringReader( m_szXSD );
            XmlTextReader xmlXSDReader = new XmlTextReader( stringXSDReader );

            try
            {
                schema.Add( null, xmlXSDReader );
                xmlValidatingReader = new XmlValidatingReader( m_validatingXMLReader );
                xmlValidatingReader.XmlResolver = null;

                xmlValidatingReader.Schemas.Add( schema );
                xmlValidatingReader.ValidationType = ValidationType.Schema;

                xmlValidatingReader.ValidationEventHandler += eventHandler;

                while( xmlValidatingReader.Read() ) ;

                bValid = true;

                Console.WriteLine( "Policy validation successful." );
            }
            catch( Exception exp )
            {
                if( xmlValidatingReader != null ) xmlValidatingReader.Close();

                Console.WriteLine( exp.ToString() );
                // Any failure, including a schema error raised by the callback or an XML syntax
                // error, reaches the caller as a FormatException carrying the original message.
                throw new FormatException( exp.Message );
            }

            return bValid;
        }

        /// <summary>
        /// Warnings are only logged. Errors throw, which aborts the read loop in Validate. Other
        /// severities are ignored.
        /// </summary>
        public void ValidationCallback( object sender, ValidationEventArgs args )
        {
            if( args.Severity == XmlSeverityType.Warning )
            {
                Console.WriteLine( "No schema found to enforce validation." );
                Console.WriteLine( "(" + m_validatingXMLReader.LineNumber + "," + m_validatingXMLReader.LinePosition + ")" + args.Message );
            }
            else
            {
                if( args.Severity != XmlSeverityType.Error ) return;

                Console.WriteLine( "Policy format error: (" + m_validatingXMLReader.LineNumber + "," + m_validatingXMLReader.LinePosition + ")" + args.Message );
                throw new FormatException( args.Message );
            }
        }


        public void CreateDefaultPolicy()
        {
            CheckReadWrite();
            Assembly a = Assembly.GetExecutingAssembly();
            // For policy "Foo" the resource is "WelbeTix.Foo_default.xml".
            System.IO.Stream s = a.GetManifestResourceStream("WelbeTix." + m_szPolicyName + "_default.xml");
            System.IO.StreamReader sr = new System.IO.StreamReader(s);
            string szXml = sr.ReadToEnd();

            LoadFromString(szXml);
            // Must come after LoadFromString, which clears the flag, so that the freshly created
            // default is reported as needing a save.
            m_bModified = true;
        }

        public string AsString()
        {
            StringBuilder strbuilderXml = new StringBuilder();
            StringWriter sw = null;

            try
            {
                sw = new StringWriter( strbuilderXml );
                m_doc.Save( sw );
            }
            catch
            {
                throw;
            }
            finally
            {
                if( sw != null )
                    sw.Close();
            }

            return strbuilderXml.ToString();
        }

        public void WriteToFile( string szPathname )
        {
            StreamWriter sw = null;

            try
            {
                // Overwrites any existing file rather than appending.
                sw = new StreamWriter( szPathname, false );
                m_doc.Save( sw );

                // Reset the modified flag so that the caller can know whether it's changed since last write!
                m_bModified = false;
                m_PropertyTable.ResetChangeTracking();
            }
            catch
            {
                throw;
            }
            finally
            {
                if( sw != null )
                    sw.Close();
            }
        }

        public int Compare( PolicyManager other )
        {
            // Negative when this policy was stamped earlier than the other, zero when the stamps
            // are equal, and positive when it was stamped later.
            return DateTime.Compare( m_dtLastModified, other.m_dtLastModified );
        }

        /// <summary>
        /// Takes a full XPath that already carries the "x:" prefixes, and throws FormatException
        /// instead of returning null.
        /// </summary>
        protected XmlNode SelectSingleNode( string szXPath )
        {
            XmlNode node = m_doc.SelectSingleNode( szXPath, m_nsmgr );
            if( node == null )
            {
                throw new FormatException( "Policy XPath query failed: " + szXPath ); ;
            }
            return node;
        }

        protected XmlNode SelectSingleNodeTranslate( string szXPath )
        {
            // Turns a relative path into a prefixed absolute one; with policy "Foo",
            // "General/Timeout" becomes "/x:Foo/x:General/x:Timeout".
            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode node = m_doc.SelectSingleNode( xpr, m_nsmgr);

            if( node == null )
            {
                throw new FormatException( "Policy XPath query failed: " + szXPath );
            }
            return node;
        }

        protected XmlNodeList SelectNodes( string szXPath )
        {
            XmlNodeList list = m_doc.SelectNodes( szXPath, m_nsmgr );
            if( list == null )
            {
                throw new FormatException( "Policy XPath query failed: " + szXPath );;
            }
            return list;
        }

        protected void SetModified()
        {
            m_bModified = true;
            // Throws FormatException if the document has no LastModified element under the root.
            XmlNode timestamp = SelectSingleNode( "/x:" + m_szPolicyName + "/x:LastModified" );
            // Written in a sortable local-time form that DateTime.Parse in Init reads back.
            timestamp.InnerText = DateTime.Now.ToString( "yyyy-MM-ddTHH:mm:ss" );
        } 

        /// <summary>
        /// Uses the same relative-path translation as SelectSingleNodeTranslate and returns the
        /// node's text with markup removed.
        /// </summary>
        public string GetStringValue( string szXPath )
        {
            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode tgtNode = SelectSingleNode( xpr );
            return tgtNode.InnerText;
        }

        public long GetLongValue( string szXPath )
        {
            return Convert.ToInt32( GetStringValue( szXPath ) );
        }

        public uint GetUInt32Value(string szXPath)
        {
            return Convert.ToUInt32(GetStringValue(szXPath));
        }

        public int GetInt32Value(string szXPath)
        {
            return Convert.ToInt32(GetStringValue(szXPath));
        }

        public UInt64 GetULONGValue( string szXPath )
        {
            return Convert.ToUInt64( GetStringValue( szXPath ) );
        }

        public Boolean GetBoolValue( string szXPath )
        {
            // Convert.ToBoolean accepts only "true" or "false" in any letter case, with
            // surrounding spaces allowed.
            return Convert.ToBoolean( GetStringValue(szXPath ) );
        }

        public string GetInnerXml( string szXPath )
        {
            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode tgtNode = SelectSingleNode( xpr );
            return tgtNode.InnerXml;
        }

        public void SetInnerXml( string szXPath, string szXml )
        {
            CheckReadWrite();

            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode tgtNode = SelectSingleNode( xpr );
            // Replaces all the child content of the target node; the text must be well-formed XML
            // fragment content.
            tgtNode.InnerXml = szXml;

            SetModified();
        }

        /// <summary>
        /// Copies child content and attributes from a node that may belong to another document.
        /// ImportNode is needed because a node cannot be attached to a document that does not own
        /// it. SetNamedItem replaces attributes with the same name, but target attributes absent
        /// from the source are left in place.
        /// </summary>
        public void MakeLike( string szXPath, XmlNode other )
        {
            CheckReadWrite();

            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode tgtNode = SelectSingleNode( xpr );
            tgtNode.InnerXml = other.InnerXml;

            foreach( XmlNode attribute in other.Attributes )
	        {
                tgtNode.Attributes.SetNamedItem( tgtNode.OwnerDocument.ImportNode( attribute, true ) );
	        }

            SetModified();
        }

        public void SetStringValue( string szXPath, string szValue )
        {
            CheckReadWrite();

            string xpr = "/x:" + m_szPolicyName + "/x:" + szXPath.Replace( "/", "/x:" );
            XmlNode tgtNode = SelectSingleNode( xpr );
            // Replaces all children with a single text node. Each call also restamps LastModified
            // through SetModified.
            tgtNode.InnerText = szValue.ToString();

            SetModified();
        }

        public void SetLongValue( string szXPath, long lValue )
        {
            SetStringValue(szXPath, lValue.ToString());
        }

        public void SetInt32Value(string szXPath, Int32 iValue)
        {
            SetStringValue(szXPath, iValue.ToString());
        }

        public void SetBoolValue( string szXPath, Boolean bValue )
        {
            // Boolean.ToString gives "True" or "False", which GetBoolValue reads back.
            SetStringValue( szXPath, bValue.ToString() );
        }

        public virtual PropertyBag GetPropertyBag()
        {
            // Returns null here; a property bag exists only where a derived class overrides this.
            return null;
        }

        /// <summary>
        /// The base handler answers only a property named "Some Boolean", with true, and leaves
        /// every other value untouched.
        /// </summary>
        protected virtual void PropertyBag_GetValue( object sender, PropertySpecEventArgs e )
        {
            switch( e.Property.Name )
            {
                case "Some Boolean":
                    e.Value = true;
                    break;
                default:
                    break;
            }
        }

        protected virtual void PropertyBag_SetValue( object sender, PropertySpecEventArgs e )
        {
            switch( e.Property.Name )
            {
                case "Some Boolean":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes each changed property's value from the table to its XPath after checking and
        /// normalising it; for example a bool edited as "TRUE" is stored as "true". A failed check
        /// throws part way through, and properties already written stay written. Change tracking is
        /// not reset here, so UpdatePolicy can still see the same changes afterwards; WriteToFile
        /// resets it. Needs a writable manager.
        /// </summary>
        public virtual bool CommitPropertyChanges()
        {
            bool bModified = false;

            for( int i = 0; i != m_Properties.Length; i++ )
            {
                if( m_PropertyTable.HasPropChanged( m_Properties[i].Key ) )
                {
                    string szValue = CheckValidPropertyAndValue( m_Properties[i].Key, m_PropertyTable[m_Properties[i].Key].ToString() );
                    SetStringValue( m_Properties[i].XPath, szValue );
                    bModified = true;
                }
            }

            if( bModified )
                SetModified();

            return bModified;
        }

        /// <summary>
        /// Pushes every property marked changed in this table into the other manager, copying the
        /// node's content and attributes. The other manager must be writable and must contain each
        /// path.
        /// </summary>
        public void UpdatePolicy( PolicyManager other )
        {
            for( int i = 0; i != m_Properties.Length; i++ )
            {
                if( m_PropertyTable.HasPropChanged( m_Properties[i].Key ) )
                {
                    XmlNode tgtNode = SelectSingleNodeTranslate( m_Properties[i].XPath );
                    other.MakeLike( m_Properties[i].XPath, tgtNode );
                }
            }

        }

        public void MergePolicy(PolicyManager other)
        {
            // With nothing loaded, the other policy is copied whole. Tracking is cleared first, so
            // none of its properties count as changed.
            if (m_doc.InnerXml.Length == 0)
            {
                m_PropertyTable.ResetChangeTracking();
                LoadFromString(other.AsString());
            }
            else
            {
                // Otherwise no values are copied. Each property whose node differs from the
                // other's, compared as markup text including attributes, is only marked changed.
                // Both documents must contain every property path, or FormatException is thrown.
                for( int i = 0; i != m_Properties.Length; i++ )
                {
                    XmlNode node1 = SelectSingleNodeTranslate(m_Properties[i].XPath);
                    XmlNode node2 = other.SelectSingleNodeTranslate(m_Properties[i].XPath);

                    string szXml1 = node1.OuterXml;
                    string szXml2 = node2.OuterXml;

                    if( szXml1 != szXml2 )
                        m_PropertyTable.SetPropChanged( m_Properties[i].Key );
                }
            }
        }

        //**********************************************************************
        /// <summary>
        /// Basic Policy class. A Policy instance defines and manages a policy
        /// property.
        /// This includes the TYPE of the property which defines what constitutes
        /// a valid value for it, the XPATH to the managed property within the policy document,
        /// an internal name/key for the policy and its DefaultValue
        /// </summary>
        public abstract class Policy
        {
            protected string m_szXPath;
            protected string m_szName;
            protected string m_szDefault;
            protected POLICYTYPE m_ptType = POLICYTYPE.POLICYTYPE_UNKNOWN;

            public enum POLICYTYPE
            {
                POLICYTYPE_NUMBER = 0,
                POLICYTYPE_STRING,
                POLICYTYPE_BOOL,
                POLICYTYPE_CHOICE,
                POLICYTYPE_RANGE,
                POLICYTYPE_TIME,
                POLICYTYPE_UNKNOWN
            }

            public Policy(POLICYTYPE type, string szXPath, string szName, string szDefault)
            {
                m_ptType = type;
                m_szXPath = szXPath;
                m_szName = szName;
                m_szDefault = szDefault;
            }

            public bool IsKey(string szKey)
            {
                return m_szName == szKey;
            }

            public abstract string CheckType(string szValue);

            /// <summary>
            /// With no access modifier, this property is private to Policy.
            /// </summary>
            POLICYTYPE PolicyType
            {
                get { return m_ptType; }
            }

            public string XPath
            {
                get { return m_szXPath; }
                set { m_szXPath = value; }
            }

            public string Key
            {
                get { return m_szName; }
            }

            public string DefaultValue
            {
                get { return m_szDefault; }
            }
        }

        public class PolicyNumber : Policy
        {
            public PolicyNumber(string szXPath, string szName, int iDefault)
                : base(POLICYTYPE.POLICYTYPE_NUMBER, szXPath, szName, iDefault.ToString())
            {
            }

            /// <summary>
            /// Int32.Parse throws for non-numeric text or values outside the Int32 range. The
            /// original string is returned unchanged, so surrounding spaces that the parse allows,
            /// as in " 42", are stored as given.
            /// </summary>
            public override string CheckType(string szValue)
            {
                Int32.Parse(szValue);	// generates exception if the format is incorrect
                return szValue;
            }
        }

        public class PolicyString : Policy
        {

            public PolicyString(string szXPath, string szName, string szDefault)
                : base(POLICYTYPE.POLICYTYPE_STRING, szXPath, szName, szDefault)
            { }

            public override string CheckType(string szValue)
            {
                return szValue;
            }
        }

        public class PolicyBool : Policy
        {

            /// <summary>
            /// The default is carried as the text "Yes" or "No".
            /// </summary>
            public PolicyBool(string szXPath, string szName, Boolean bDefault)
                : base(POLICYTYPE.POLICYTYPE_BOOL, szXPath, szName, bDefault ? "Yes" : "No")
            {}

            public override string CheckType(string szValue)
            {
                if (String.Compare(szValue, "true", true) != 0 && String.Compare(szValue, "false", true) != 0)
                {
                    throw new FormatException("Value must be 'True' or 'False");
                }
                // Matches case-insensitively and stores lowercase, so "False" becomes "false".
                return szValue.ToLower();
            }
         }

        public class PolicyChoice : Policy
        {
            private string[] m_szOptions;

            public PolicyChoice(string szXPath, string szName, string szOptions, string szDefault)
                : base(POLICYTYPE.POLICYTYPE_CHOICE, szXPath, szName, szDefault)
            {
                // Options come as one newline-separated string; "Low\nHigh" gives two options.
                m_szOptions = szOptions.Split(new char[] { '\n' });
            }

            public override string CheckType(string szValue)
            {
                int i = 0;
                for (i = 0; i != m_szOptions.Length; i++)
                {
                    // Case-insensitive, so with options "Low" and "High" the value "low" is
                    // accepted. It is returned as typed, not as the option's spelling.
                    if (String.Compare(m_szOptions[i], szValue, true) == 0)
                    {
                        break;
                    }
                }

                // The loop ran off the end only when no option matched; the error lists every
                // option separated by commas.
                if (i == m_szOptions.Length)
                {
                    string szAllOptions = "";
                    for (i = 0; i != m_szOptions.Length; i++)
                    {
                        if (i != 0) szAllOptions += ", ";
                        szAllOptions += m_szOptions[i];
                    }

                    throw new FormatException("Value must be one of the following: " + szAllOptions);
                }

                return szValue;
            }
        }

        public class PolicyRange : Policy
        {
            int m_iFirst;
            int m_iLast;

            public PolicyRange(string szXPath, string szName, int iFirst, int iLast, int iDefault)
                : base( POLICYTYPE.POLICYTYPE_RANGE, szXPath, szName, iDefault.ToString() )
            {
                m_iFirst = iFirst;
                m_iLast = iLast;
            }

            public override string CheckType(string szValue)
            {
                int iValue = Int32.Parse(szValue);
                // Both bounds are inclusive; with a range of 1 to 10, "10" passes and "0" or "11"
                // throws. Non-numeric text throws from Int32.Parse first.
                if (iValue < m_iFirst || iValue > m_iLast)
                {
                    throw new FormatException("Value must be in the range " + m_iFirst + " to " + m_iLast);
                }

                return szValue;
            }
        }

        public class PolicyTime : Policy
        {

            public PolicyTime(string szXPath, string szName, string szDefault)
                : base(POLICYTYPE.POLICYTYPE_TIME, szXPath, szName, szDefault)
            { }


            public override string CheckType(string szValue)
            {
                try
                {
                    char[] Delimeter = { ':' };
                    string[] Times = szValue.Split(Delimeter);
                    Boolean bInvalidTime = false;
                    // Only a three-part value has its length checked: "07:30:00" totals 6
                    // characters and passes, while "7:30:00" totals 5 and is rejected. Values with
                    // other part counts skip this check and are left to the parse.
                    if (Times.Length == 3)
                    {
                        int iLength = 0;
                        for (int j = 0; j != 3; j++)
                            iLength += Times[j].Length;
                        bInvalidTime = (iLength != 6);
                    }
                    if (bInvalidTime)
                    {
                        throw new FormatException("Value must be a valid 24h time (HH:mm:ss)");
                    }

                    CultureInfo oCultureInfo = new CultureInfo("en-GB", false);
                    // The fixed date supplies a context so the parse checks the time fields,
                    // rejecting for example "25:00:00".
                    DateTime.Parse("01/01/2004 " + szValue, oCultureInfo);	// so I can utilise a library call to do the hours and minutes check
                }
                catch
                {
                    // Every failure, including the one thrown above, is reported with this single
                    // message.
                    throw new FormatException("Value must be a valid 24h time (HH:mm:ss)");
                }

                return szValue;
            }
        }


    }
}
