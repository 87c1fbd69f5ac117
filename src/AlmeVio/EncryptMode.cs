/*
 * Chooses the direction of a cipher operation: ENCRYPT is 0, DECRYPT is 1.
 */
namespace AlmeVio
{
    public enum EncryptMode
    {
        ENCRYPT,
        DECRYPT
    }
}
