/*
 * A filter enum and an interface that tries to guess an IP string's prefix length.
 */
namespace System.Net  
{
    public enum FilterEnum  
    {
        All = 0,
        Usable = 1
    }  

    public interface ICidrGuess  
    {
        bool TryGuessCidr(string ip, out byte cidr);
    }
}
