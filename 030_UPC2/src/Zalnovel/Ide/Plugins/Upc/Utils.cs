/*
 * Splits a "host:port" string into host and port, using port 10400 when no port is given.
 */
using System;

namespace Zalnovel.Ide.Plugins.Upc
{
    public class Utils
    {
        public static void SplitAddres(String address, out String result, out int port)
        {
            var temp = address.Split(':');
            // The default is used when there is no colon, e.g. "host" gives port 10400.
            port = 10400;
            if (temp.Length == 0 || address.Length == 0)
            {
                throw new SplitAddresException("Пустой адрес");
            }
            else if (temp.Length > 2)
            {
                throw new SplitAddresException("Неправильный адрес");
            }
            try
            {
                // A parse failure such as "host:abc" becomes SplitAddresException; "host:80" gives
                // port 80.
                if (temp.Length == 2) port = int.Parse(temp[1]);
            }
            catch (Exception)
            {
                throw new SplitAddresException("Неправильный порт");
            }
            result = temp[0];
        }
    }
}
