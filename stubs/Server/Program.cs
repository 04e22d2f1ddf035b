// Stand-in for the app's backend: runs the JSON-RPC and WebSocket server on 127.0.0.1:5290.
Backend.Build(args).Run();
