/*
 * Collects Autofac modules, builds a container from them and can publish it as the static Current
 * context. The static helpers resolve repositories, type caches and the error service through
 * Current, so a Build(true) must come before any of them are used. Autofac lets a ContainerBuilder
 * be built only once, so each instance should call Build a single time, after every RegisterModule
 * call. It also holds a system clock that can be pinned.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using Calteto.Services;
using System.Threading.Tasks;
using Autofac;
using Calteto.Tools;
using System.Reflection;
using System.ComponentModel;
using IContainer = Autofac.IContainer;
using Module = Autofac.Module;


namespace Calteto.Repository
{
	public class AutoLocator
	{
		private ContainerBuilder builder;
		private IContainer container;

		private List<Module> mods;

		public AutoLocator()
		{
			builder = new ContainerBuilder();

			mods = new List<Module>();
		}

		public void RegisterModule(Module mod)
		{
			mods.Add(mod);
		}

		/// <summary>
		/// With setcurrent false, Current keeps whatever container was published earlier.
		/// </summary>
		public void Build(bool setcurrent = false)
		{
			RegisterModules(builder, mods);

			BuildInternal(builder);

			container = builder.Build();

			if (setcurrent)
			{
				Current = container;
			}
		}




		protected virtual void RegisterModules(ContainerBuilder b, IEnumerable<Module> ms)
		{
			

			foreach (Module m in ms)
			{
				b.RegisterModule(m);
			}
		}

		public static IComponentContext Current { get; set; }

		/// <summary>
		/// Hook for subclasses to add registrations directly; it runs after the queued modules are
		/// registered and before the container is built.
		/// </summary>
		protected virtual void BuildInternal(ContainerBuilder builder)
		{
			
		}

		public static T GetInstance<T>(string key) where T : class
		{
			return Current.ResolveNamed<T>(key);
		}

		public static Calteto.Repository.IRepository Repository(string key = null)
		{
			// A key that IsEmpty reports as empty falls back to the registration named DEFAULT.
			if (key.IsEmpty())
			{
				key = "DEFAULT";
			}

			return ExactRepository(key);
		}

		public static Calteto.Repository.IRepository NewRepository()
		{
			// A new GUID serves both as the named-registration key and as the repository's Id.
			return ExactRepository(Guid.NewGuid().ToString());
		}

		public static Calteto.Repository.IRepository ExactRepository(string key)
		{
			// An empty key returns null instead of resolving.
			if (key.IsEmpty())
			{
				return null;
			}

			Calteto.Repository.IRepository r = GetInstance<Calteto.Repository.IRepository>(key);
			// Stamps the resolved repository with the key it was resolved by.
			r.Id = key;

			return r;
		}

		public static ITypeCache<T> GetCache<T>() where T : class, Calteto.Repository.IDocument
		{
			return Current.Resolve<ITypeCache<T>>();
		}

		public static void SendError(Exception ex)
		{
			// The returned task is discarded, so the caller does not wait for the send.
			_ = Current.Resolve<IErrorService>().SendAsync(ex);
		}

		public static async Task SendErrorAsync(string ex)
		{
			await Current.Resolve<IErrorService>().SendAsync(ex);
		}

		public static async Task SendErrorAsync(Exception ex)
		{
			await Current.Resolve<IErrorService>().SendAsync(ex);
		}

		/// <summary>
		/// Null means the live clock is used. After SystemDate is set, every read returns that same
		/// value until ClearSystemDate runs.
		/// </summary>
		static DateTime? _systemDate = null;
		public static DateTime SystemDate
		{
			get
			{
				if (_systemDate == null)
				{
					return DateTime.Now;
				}
				else
				{
					return _systemDate.GetValueOrDefault();
				}
			}
			set
			{
				_systemDate = value;
			}
		}

		public static void ClearSystemDate()
		{
			_systemDate = null;
		}
	}
}
