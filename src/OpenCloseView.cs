/*
 * A panel that opens by activating its object and closes by deactivating it. OnOpenStart runs once
 * the panel is active and OnCloseStart before it goes inactive; isClosed follows OnEnable and
 * OnDisable, so a panel that starts inactive starts closed.
 */
using System.Threading.Tasks;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class OpenCloseView : AddressableMonoBehaviour
	{
		public bool isClosed { get; private set; } = true;

		protected virtual void OnEnable()
		{
			isClosed = false;
		}

		protected virtual void OnDisable()
		{
			isClosed = true;
		}

		public virtual Task Open()
		{
			gameObject.SetActive(true);
			OnOpenStart();
			return Task.CompletedTask;
		}

		public virtual Task Close()
		{
			if(!isClosed)
			{
				OnCloseStart();
				gameObject.SetActive(false);
			}
			return Task.CompletedTask;
		}

		public virtual void OnOpenStart()
		{
		}

		public virtual void OnCloseStart()
		{
		}
	}
}
