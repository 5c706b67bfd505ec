namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	/// <summary>
	/// A concrete strategy essentially encapsulates behavior that esentially injects behavior into the neccessary MLLayers at defined points in time during the MLLayer push/pop pipeline
	/// At the moment, this is done with custom materials and shaders.
	/// </summary>
	public interface IRenderStrategy
	{
		void Initialize();

		/// <summary>
		/// Push and pop both get the layer being left and the layer being entered, so a strategy
		/// can act on both sides of the change.
		/// </summary>
		void PushLayer(IMLLayer fromLayer, IMLLayer toLayer);

		void PopLayer(IMLLayer fromLayer, IMLLayer toLayer);

		/// <summary>
		/// Called when screen changes i.e. width and height
		/// </summary>
		void ScreenChanged();
	}
}
