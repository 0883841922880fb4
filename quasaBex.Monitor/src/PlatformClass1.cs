/*
 * Declares an empty public class that has no members or behavior.
 */
namespace quasaBex.Monitor;

public class PlatformClass1 {}
