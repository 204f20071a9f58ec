/*
 * Keeps a singleton pool of inactive ChunkRenderer clones, filled with initAmount copies in Start
 * and grown by one whenever GetRenderer finds it empty.
 */
using UnityEngine;

public class RendererPool : MonoBehaviour
{
	public int initAmount;

	public ChunkRenderer chunkRenderer;

	private ThreadSafeQueue<ChunkRenderer> renderers = new ThreadSafeQueue<ChunkRenderer>();

	private static RendererPool instance;

	public static RendererPool Instance => instance;

	private void Start()
	{
		for (int i = 0; i < initAmount; i++)
		{
			ChunkRenderer chunkRenderer = Object.Instantiate(this.chunkRenderer, base.transform);
			chunkRenderer.pool = this;
			chunkRenderer.gameObject.SetActive(value: false);
			renderers.Enqueue(chunkRenderer);
		}
	}

	/// <summary>
	/// Renderers come back still inactive with layer, sorting layer and order applied; activating
	/// them is left to the caller.
	/// </summary>
	public ChunkRenderer GetRenderer(ChunkRenderer.SortingLayer sortingLayer, int order, int layer, ChunkID chunkID)
	{
		ChunkRenderer chunkRenderer;
		if (renderers.Count > 0)
		{
			chunkRenderer = renderers.Dequeue();
		}
		else
		{
			chunkRenderer = Object.Instantiate(this.chunkRenderer, base.transform);
			chunkRenderer.pool = this;
			chunkRenderer.gameObject.SetActive(value: false);
		}
		chunkRenderer.gameObject.layer = layer;
		chunkRenderer.SetLayer(sortingLayer, chunkID);
		chunkRenderer.SetOrder(order);
		return chunkRenderer;
	}

	/// <summary>
	/// No deactivation or reset happens here, so the renderer is reused in whatever state it is
	/// handed back.
	/// </summary>
	public void ReturnToPool(ChunkRenderer renderer)
	{
		renderers.Enqueue(renderer);
	}

	private void Awake()
	{
		// Set in Awake so Instance is ready for other objects' Start methods.
		instance = this;
	}
}
