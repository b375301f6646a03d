using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading.Tasks;

namespace Cards.Services
{
    public class TokenSaveService
    {
        private const string tokenfileName = "loginToken";
        private const string userfileName = "loginUserName";

        public async Task SaveToken(string token, string username)
        {
            await SaveData(token, tokenfileName);
            await SaveData(username, userfileName);
        }

        public async Task Logout()
        {
            await SaveData("", tokenfileName);
        }

        public async Task SaveData(string data, string fileName)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
            StreamWriter srWriter = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create, isoStore));

            if(data != null)
                await srWriter.WriteAsync(data);

            srWriter.Flush();
            srWriter.Close();
        }

        async Task<string> GetData(string fileName)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
            StreamReader srReader = new StreamReader(new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, isoStore)); ;

            var str = new StringBuilder();

            if(srReader == null)
                return null;

            while (!srReader.EndOfStream)
            {
                string line;
                line = (await srReader.ReadLineAsync()).Trim();
                str.Append(line);
            }

            srReader.Close();
            
            return str.ToString();
        }

        public async Task<(string token,string username)> GetToken()
        {
            string token = await GetData(tokenfileName);
            string username = await GetData(userfileName);
            return (token,username);
        }
    }
}
