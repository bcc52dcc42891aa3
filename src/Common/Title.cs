/*
 * A plain holder for a title's En and Np strings, with no behavior.
 */
namespace Common
{
    public class Title
    {
        public string En;
        public string Np;
    }
}
