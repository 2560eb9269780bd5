/*
 * Writes a library to its Library.Info file as XML using XmlSerializer, with the watch, document
 * and revision types registered so the serializer can handle them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ZalriNix
{
    public class Save
    {
        /// <summary>
        /// Returns false only for a null library; the writer is closed in finally even if
        /// serializing throws.
        /// </summary>
        public static bool SaveLibrary( Library library )
        {
            if( library != null )
            {
                TextWriter fileWriter = new StreamWriter( library.Location + "\\Library.Info" );
                if( fileWriter != null )
                {
                    try
                    {
                        // These types are passed to the serializer in addition to Library so it
                        // can handle them when they appear in the object graph.
                        Type[] extraTypes = { typeof( Library ), typeof( WatchItem ), typeof( Document ), typeof( Revision ), typeof( RevisionFilename ) };
                        XmlSerializer xmlFormatter = new XmlSerializer( typeof( Library ), extraTypes );
                        xmlFormatter.Serialize( fileWriter, library );
                        fileWriter.Flush();
                    }
                    finally
                    {
                        fileWriter.Close();
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
