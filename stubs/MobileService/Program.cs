// Stand-in of the Mobile Cabinet Service, its sign-in and S3 (see CabinetService).
// Arguments: PORT (default 5080) and DATA_FOLDER (default lanterex-service in the temp folder).
using System;
using System.IO;
using LanteRex.MobileService;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var dataDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "lanterex-service"));
await using var service = await CabinetService.StartAsync(port, dataDir);
Console.WriteLine($"Listening on {service.BaseUrl} (data in {dataDir})");
Console.WriteLine($"Pairing code for {service.MobileUserName} (also in {service.PairingCodeFile}):");
Console.WriteLine(service.PairingCode);
await service.WaitForShutdownAsync();
