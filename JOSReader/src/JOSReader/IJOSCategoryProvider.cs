using quasaBex.ProjectReader.Interfaces;

namespace JOSReader
{
}
