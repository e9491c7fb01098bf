/*
 * Post outcome: a success flag and the reply, which is set only on success.
 */
namespace DALTATO.Integration
{
    public class IntegrationResponse<TResponse>
    {
        public bool IsSucceded { get; set; }
        public TResponse Response { get; set; }
    }
}
