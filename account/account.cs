namespace account
{
    /// <summary>
    /// One entry of the account list that xmloperation saves to and reads from an XML file.
    /// </summary>
    public class account
    {
        public string Username;
        public string Password;
    }
}
