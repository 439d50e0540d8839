// Starts the stand-in game backend; clients reach it through HTTP_PROXY=http://127.0.0.1:<port>.
SeldaLor.Backend.BackendServer.Build(args).Run();
