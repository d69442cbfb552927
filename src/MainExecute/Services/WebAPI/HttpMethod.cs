/*
 * Four HTTP verbs as a plain enum, valued 0 to 3 in declared order.
 */
namespace Q.MainExecute.Services.WebAPI
{
    public enum HttpMethod
    {
        POST,
        GET,
        PUT,
        DELETE
    }
}
