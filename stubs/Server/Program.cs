// Stand-in for the e-portfolio server the app syncs with: runs it on the address of the code's own
// Development server (http://localhost:14688).
namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            EportfolioServer.Create().Run();
        }
    }
}
