/*
 * Connects to a SQL Server database using the first four command-line arguments, reports whether a
 * connection succeeds, then runs the script file and prints any errors.
 */
#:project ../src/oSQL.csproj
// Example: dotnet run example/run.cs SERVER DATABASE USER PASSWORD SCRIPTFILE
using ExecuteAll;

oSQL sql = new oSQL();
sql.ServerName = args[0];
sql.DatabaseName = args[1];
sql.User = args[2];
sql.Password = args[3];
sql.ConnectionString = $"Server={args[0]};Database={args[1]};User Id={args[2]};Password={args[3]}";
Console.WriteLine("Able to connect: " + sql.isAbleToConnect());
string errors = sql.ExecuteNonQueryEx(File.ReadAllText(args[4]));
// An empty string from ExecuteNonQueryEx means no statement reported an error.
Console.WriteLine(errors == "" ? "The script ran." : "Errors:\n" + errors);
