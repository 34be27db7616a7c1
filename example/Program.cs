// Prints a user's keys and a key's password from a CredentialBroker Service:
// dotnet run --project example -- HOST PORT USER KEY
using System;
using AutoMate.Communications.CredentialBroker.Client;

var client = new CredentialBrokerClient(new Configuration(args[0], int.Parse(args[1])));
try
{
    var keys = await client.GetAllKeysAsync(args[2]);
    Console.WriteLine("Keys of " + args[2] + ": " + string.Join(", ", keys.Data.Keys));
    Console.WriteLine("Password of " + args[3] + ": " + await client.GetPasswordAsync(args[3]));
    return 0;
}
catch (Exception e)
{
    Console.WriteLine(e.Message);
    return 1;
}
