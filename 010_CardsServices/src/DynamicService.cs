using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;
using System.Net.Http;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;


namespace Cards.Services
{
    public class DynamicService: SyncConsumerService
    {
        public DynamicService
        (
            ITokenProviderFactory factory,
            ILocator loc,
            bool standardscope = true
            ): base(factory, loc, standardscope)
        {

        }

        public async Task<T> Load<T>(string id) where T: class, IDocument
        {
            var items = await Query<T>().Add(d => d.Id == id).Execute();
            var item = items?.FirstOrDefault();
            return item;
        }

        public async Task<IEnumerable<T>> LoadMany<T>(IEnumerable<string> ids) where T: class, IDocument
        {
            var items = await Query<T>().ArrayContains(ids,d => d.Id).Execute();
            return items;
        }
    }
}
