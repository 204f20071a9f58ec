/*
 * Plain value-type pair of a string key and a string value, filled through the constructor or the
 * public fields.
 */
namespace RiseUtils
{
    public struct StringTuple
    {
        public string key;
        public string value;

        public StringTuple(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
