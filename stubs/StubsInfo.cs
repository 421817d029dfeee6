namespace Stubs { internal static class StubsInfo { } }
