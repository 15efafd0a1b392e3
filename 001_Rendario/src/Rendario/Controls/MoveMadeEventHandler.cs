using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Обработчик события MoveMade
	/// </summary>
	public delegate void MoveMadeEventHandler(object sender, MoveMadeEventArgs e);
}
