/*
 * Lists the two HTTP verbs that SendHttpRequest knows how to send.
 */
namespace Meldaro.Api.Enums
{
     public enum SyncMethods
     {
         POST = 1,
         GET = 2
     }
}
