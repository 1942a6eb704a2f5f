namespace HouseCommon
{
    /// <summary>
    /// The signed-in user of the client; the start sets it before any window opens.
    /// </summary>
    public class HouseGlobal
    {
        public static HouseUser CurrentUser;
    }

    public class HouseUser
    {
        public string City;
    }
}
