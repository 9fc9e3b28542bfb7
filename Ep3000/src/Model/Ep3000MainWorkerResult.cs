/*
 * Wraps the reading from one main worker run so the completion handler can recover it from
 * e.Result.
 */
using Infrastructure.Models;
namespace Ep3000.Model
{
    public class Ep3000MainWorkerResult
    {
        public Ep3000Model Model { get; set; }
        public Ep3000MainWorkerResult(Ep3000Model model)
        {
            Model = model;
        }
    }
}
