// Stand-in for the game server (placeholder entry point until the server lands).
class Program { static void Main() { } }
