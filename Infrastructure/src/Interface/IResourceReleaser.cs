/*
 * A view the shell can leave and enter: Stop releases its port and timers, Begin starts them.
 */
namespace Infrastructure.Interface
{
    public interface IResourceReleaser
    {
        void Stop();

        void Begin();
    }
}
