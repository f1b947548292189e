namespace DDSServerDataInterface
{
    using System;
    using System.Text;
    using System.IO;
    using System.Xml;
    
	/// <summary>
	/// Builds one XML log request per event and stores it through DDSObjectData; failures are
	/// reported by the return value, not by exceptions.
	/// </summary>
	public class ServerEvents
	{
        /// <summary>
        /// The numeric value, not the name, is written into the record, so existing numbers must
        /// stay fixed.
        /// </summary>
        public enum Level
        { 
            Debug = 0,
            Config = 1,
            Info = 2,
            Warning = 3,
            Exception = 4,
            Error = 5,
            _ERROR = Error,
            critical = Error
        }
		#region Constructors

        public ServerEvents() {}

		#endregion

		#region Methods

		/// <summary>
		/// Publish this event in the Server event log.
		/// </summary>
		/// <param name="szBody"> Body of the message to be logged. </param>
		/// <returns> True is success, false otherwise. </returns>
		public bool AddEvent(string szBody)
		{
			// Short overloads log at Info level with error number 0 and the title "Server".
			return AddEvent(ServerEvents.Level.Info, 0, "Server", szBody);
		}

		/// <summary>
		/// Publish this event in the Server event log.
		/// </summary>
		/// <param name="level"> Log level. </param>
		/// <param name="szBody"> Body of the event, the message to be logged. </param>
		/// <returns> True is success, false otherwise. </returns>
		public bool AddEvent(ServerEvents.Level level, string szBody)
		{
			return AddEvent(level, 0, "Server", szBody);
		}

		/// <summary>
		/// Publish this event in the Server log.
		/// </summary>
		/// <param name="level"> Log level</param>
		/// <param name="iErrorNumber"> Error number </param>
		/// <param name="szTitle"> Title of the message to be logged</param>
		/// <param name="szBody"> Body of the message to be logged</param>
		/// <returns> True is success, false otherwise. </returns>
		public bool AddEvent(ServerEvents.Level level, int iErrorNumber, string szTitle, string szBody)
		{
			bool bReturn = false;
			StringBuilder sb = new StringBuilder();
			StringWriter sw = null;
			XmlTextWriter doc = null;
			try
			{
				sw = new StringWriter(sb) ;
				doc = new XmlTextWriter(sw);

                // Passing true writes standalone="yes" into the XML declaration.
                doc.WriteStartDocument( true );

                    // Only the root element carries the namespace; the child elements inherit it
                    // as the default namespace.
                    doc.WriteStartElement( "logrequest", "www.ixranix.example" );
                    doc.WriteStartElement( "oid" );
                    doc.WriteString ( "1" );
                    doc.WriteEndElement();
                    doc.WriteStartElement( "errornumber" );
                    doc.WriteString ( iErrorNumber.ToString() );
                    doc.WriteEndElement();
                    doc.WriteStartElement( "level" );
                    // Writes the enum's integer, e.g. Level.Warning gives "3".
                    doc.WriteString( ((int)level).ToString() );
                    doc.WriteEndElement();
                    doc.WriteStartElement( "title" );
                    doc.WriteString( szTitle );
                    doc.WriteEndElement();
                    doc.WriteStartElement( "body" );
                    doc.WriteString( szBody );
                    doc.WriteEndElement();

                    doc.WriteEndElement();
                doc.WriteEndDocument();

				DDSObjectData objData = new DDSObjectData(string.Empty);
                // Success means the store reported a count above zero; zero or a negative result
                // returns false.
                bReturn = (objData.AddEventRecord(sb.ToString()) > 0);
			}
			catch (Exception serverEx)
			{
				// Any failure, including one from the store, is written to the console and
				// swallowed, so the caller only sees false.
				Console.WriteLine(serverEx.ToString());
			}
			finally
			{
				// Close the XML writer before the StringWriter it wraps.
				if (doc != null)
					doc.Close();
				if (sw != null)
					sw.Close();
			}
			return bReturn;
		}

		#endregion		
	}
}
