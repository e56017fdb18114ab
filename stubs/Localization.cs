// Stand-in for the suite's string resources Common.Localization: the texts the module shows, in English.
namespace Common.Localization.Properties
{
    public static class Resources
    {
        public static string Save_Session_And_Exit => "Save session and exit";

        public static string Save_Session => "Save session";

        public static string Save_Current_Session_To_File => "Save current session to file";

        public static string Open_Session_From_File => "Open session from file";

        public static string Print => "Print";

        public static string Show_journal => "Show journal";

        public static string Show_settings => "Show settings";

        public static string Show_help => "Show help";

        public static string Clear_data_for_current_test => "Clear data for current test";

        public static string Aud => "Audiometry";

        public static string DataEditor => "Data editor";

        public static string DataAlreadyExists => "Data already exists. Overwrite?";

        public static string DeleteCurve => "Delete curve";

        public static string Continue_Question => "Continue?";
    }
}
