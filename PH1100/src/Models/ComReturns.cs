/*
 * What a ComService call hands back to the view model: the kind of result and the result itself
 * (an error text, a port name or an Rs485Model).
 */
namespace PH1100.Models
{
    public class ComReturns
    {
        public ComReturns(ReturnTypes returnType, object result)
        {
            ReturnType = returnType;
            Result = result;
        }

        public ReturnTypes ReturnType { get; private set; }

        public object Result { get; private set; }
    }
}
