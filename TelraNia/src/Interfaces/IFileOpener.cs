/*
 * Opens the file at a local path; the call is awaited as a ValueTask.
 */
using System.Threading.Tasks;

namespace TelraNia.Interfaces
{
    public interface IFileOpener
    {
        ValueTask OpenAsync(string filePath);
    }
}
