/*
 * Immutable account-and-key pair with value equality, so two instances built from the same strings
 * compare equal and hash alike.
 */
namespace MiraLor.Cloud
{
    public class FileId
    {
        public FileId(string account, string key)
        {
            if (account is null)
                throw new System.ArgumentNullException(nameof(account));

            if (key is null)
                throw new System.ArgumentNullException(nameof(key));

            Account = account;
            Key = key;
        }

        public string Account { get; }

        public string Key { get; }

        public override bool Equals(object obj)
        {
            // Both parts are compared as ordinal, case-sensitive strings, so FileId("a","k")
            // equals another FileId("a","k") but not FileId("a","K").
            if (obj is FileId other && Account == other.Account && Key == other.Key)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            return Account.GetHashCode() ^ Key.GetHashCode();
        }
    }
}
