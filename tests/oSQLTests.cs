// Tests of oSQL's three jobs against stubs/sqlserver.py on 127.0.0.1,14330 (see README.md).
using System;
using Xunit;

namespace ExecuteAll
{
    public class oSQLTests
    {
        /// <summary>
        /// The N format gives 32 hex digits without hyphens, so the name stays a plain identifier.
        /// </summary>
        private static readonly string Database = "test" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Builds a client for the stub server with the given password, so each test varies only
        /// the password.
        /// </summary>
        private static oSQL Connect(string password)
        {
            oSQL sql = new oSQL();
            sql.ServerName = "127.0.0.1,14330";
            sql.DatabaseName = Database;
            sql.User = "sa";
            sql.Password = password;
            sql.ConnectionString = $"Server=127.0.0.1,14330;Database={Database};User Id=sa;Password={password}";
            return sql;
        }

        [Fact]
        public void IsAbleToConnect()
        {
            Assert.True(Connect("Secret1").isAbleToConnect());
            Assert.False(Connect("wrong").isAbleToConnect());
            oSQL sql = Connect("Secret1");
            // An empty connection string must yield false rather than throw.
            sql.ConnectionString = "";
            Assert.False(sql.isAbleToConnect());
        }

        [Fact]
        public void ExecuteNonQuery()
        {
            oSQL sql = Connect("Secret1");
            Assert.Equal("", sql.ExecuteNonQuery("CREATE TABLE people (name text)\nGO\nINSERT INTO people VALUES ('Ann')"));
            // This relies on the line above having created the table.
            Assert.Equal("table people already exists", sql.ExecuteNonQuery("CREATE TABLE people (name text)"));
            // A failed login comes back as message text, not as an exception.
            Assert.Equal("Login failed for user 'sa'.", Connect("wrong").ExecuteNonQuery("SELECT 1"));
        }

        [Fact]
        public void ExecuteNonQueryEx()
        {
            oSQL sql = Connect("Secret1");
            // Both the leading block comment and the lowercase go must be accepted.
            Assert.Equal("", sql.ExecuteNonQueryEx("/* goods */ CREATE TABLE goods (id int UNIQUE)\ngo\nINSERT INTO goods VALUES (1)"));
            // The insert into goods succeeds, so exactly two errors come back, each followed by a
            // newline and a carriage return.
            Assert.Equal("no such table: missing\n\rno such table: missing\n\r", sql.ExecuteNonQueryEx(
                "INSERT INTO missing VALUES (1)\ngo\nINSERT INTO\ngoods VALUES (2); /* then */ INSERT INTO missing VALUES (1) /* fails */"));
        }
    }
}
