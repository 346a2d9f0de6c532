namespace Dalledor
{
    internal class REDVersion
    {
        public const string CopyrightYear = "2017-2018";
        public const string PublicVersion = "1.0.0";
        public const string AssemblyVersion = "1.0.0";
    }
}
