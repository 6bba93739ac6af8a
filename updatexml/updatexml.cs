namespace updatexml
{
    /// <summary>
    /// One entry of the version list: a version and the address it is fetched from.
    /// </summary>
    public class updatexml
    {
        public string Version;
        public string Url;
    }
}
