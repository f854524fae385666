/*
 * Holds one Resource per type, loaded from GameProgress when Instance is first used. Save copies
 * them back into GameProgress, and GameProgress calls it each second.
 */
namespace OneBitClicker.Scripts.Logic
{
	public class ResourceManager
	{
		private static ResourceManager _resourceManager;

		private readonly Resource[] _resources;

		private ResourceManager()
		{
			GameProgress.Instance.Load(out _resources);
			var coinResource = _resources[(int)ResourceTypes.Coin];
			// A coin balance below 3 gets 3 added; for example, 1 coin becomes 4.
			if (coinResource.Value < 3)
			{
				coinResource.IncreaseBy(3);
			}
		}

		public static ResourceManager Instance => _resourceManager ?? (_resourceManager = new ResourceManager());

		public Resource Get(ResourceTypes resourceType)
		{
			return _resources[(int) resourceType];
		}

		public void Save()
		{
			GameProgress.Instance.Save(_resources);
		}
	}

	public class Resource
	{
		private readonly ResourceTypes _resourceType;
		private float _value;

		public Resource(ResourceTypes resourceType)
		{
			_resourceType = resourceType;
			_value = 0f;
		}

		public Resource(ResourceTypes resourceType, float value)
		{
			if (value < 0f)
			{
				value = 0f;
			}

			_resourceType = resourceType;
			_value = value;
		}

		private Resource() { }

		public float Value => _value;

		public ResourceTypes ResourceType => _resourceType;

		public Resource IncreaseBy(float value)
		{
			if (value < 0f)
			{
				value = 0f;
			}

			_value += value;
			// Returns a snapshot that holds the new total, not the amount added.
			return new Resource(_resourceType, _value);
		}

		public Resource DecreaseBy(float value)
		{
			_value -= value;
			if (_value < 0)
			{
				// Returns the amount actually removed: with 5 held, DecreaseBy(8) leaves 0 and
				// returns 5.
				value += _value;
				_value = 0f;
			}
			return new Resource(_resourceType, value);
		}
	}
}
