/*
 * Declares an internal class whose only member is an empty constructor.
 */
using System.Security.Cryptography;

namespace Dravario.Security
{
    internal class Cryptolib
    {
        public Cryptolib()
        {

        }


    }
}
