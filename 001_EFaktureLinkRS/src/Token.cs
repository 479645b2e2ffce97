/*
 * Wraps a single token string that is set by the constructor and replaceable through TokenValue,
 * without any checks.
 */
namespace EFaktureLinkRS
{
    class Token
    {
        private string tokenValue;

        public string TokenValue
        {
            get { return tokenValue; }
            set { tokenValue = value; }
        }

        public Token(string t)
        {
            tokenValue = t;
        }
    }
}
