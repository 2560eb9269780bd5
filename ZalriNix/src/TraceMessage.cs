/*
 * Thin wrappers over System.Diagnostics.Trace in three severities: level 1 traces errors, level 2
 * warnings and level 3 information. Each level's one-argument form passes its text on as the
 * message with an empty filename.
 */
namespace ZalriNix
{
   public class TraceMessage
    {
        public static void TraceLevel1( string filename)
        {
            TraceLevel1("", filename);
        }
        /// <summary>
        /// With a filename, the message comes first, e.g. ("a.ini", "load failed") traces "load
        /// failed  :   a.ini"; a null or empty filename traces the message alone.
        /// </summary>
        public static void TraceLevel1(string filename, string message)
        {
            if (filename != null && filename.Length > 0)
            {
                
                System.Diagnostics.Trace.TraceError("{1}  :   {0}", filename, message);
            }
            else
                System.Diagnostics.Trace.TraceError( message);

        }

        public static void TraceLevel2(string filename)
        {
            TraceLevel2("", filename);
        }
        public static void TraceLevel2(string filename, string message)
        {
            if (filename != null && filename.Length > 0)
            {
                
                System.Diagnostics.Trace.TraceWarning("{1}  :   {0}", filename, message);
            }
            else
                System.Diagnostics.Trace.TraceWarning(message);

        }

        public static void TraceLevel3(string filename)
        {
            TraceLevel3("", filename);
        }
        public static void TraceLevel3(string filename, string message)
        {
            // Only this level swallows exceptions raised while tracing, so informational output
            // never disrupts the caller.
            try
            {
                if (filename != null && filename.Length > 0)
                {

                    System.Diagnostics.Trace.TraceInformation("{1}  :   {0}", filename, message);
                }
                else
                    System.Diagnostics.Trace.TraceInformation(message);
            }
            catch
            {}

        }
    }
}
