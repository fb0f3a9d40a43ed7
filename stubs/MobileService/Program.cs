// Stand-in of the Mobile Cabinet Service (written in full by the service issue).
System.Console.Error.WriteLine("The stand-in service is not written yet.");
