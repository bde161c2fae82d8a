// Stand-in for the TRUexchange web service: see StubServer.cs.
TRUexchangeServer.StubServer.Create(args).Run();
