/*
 * Two-valued result status for a user files request.
 */
namespace Lorsavo.MagicLens.MLC.Authorization
{
    public enum UserFilesRequestStatus
    {
        OK = 0,
        NOk = 1
    }
}
