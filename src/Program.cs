using System;
using HouseClient.WebInfoImport.Website;

namespace HouseClient.WebInfoImport
{
    class Program
    {
        /// <summary>
        /// The entry point does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }
    }
}
