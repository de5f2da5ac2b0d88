/*
 * Member names are sent verbatim as HTTP methods via ToString.
 */
namespace Tournaments.API.Utils
{
    public enum Verbs
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
