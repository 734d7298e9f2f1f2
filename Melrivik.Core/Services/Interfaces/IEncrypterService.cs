/*
 * Maps a string value to a hash string through one method.
 */
namespace Melrivik.Core.Services.Interfaces
{
    public interface IEncrypterService
    {
        string GetHash(string value);
    }
}
