namespace JOSReader
{
}
