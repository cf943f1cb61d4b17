// Creates the example game, runs its loop until it exits, then disposes of it.
using var game = new Solteto.Backend.Example.ExampleGame();
game.Run();
