// Script API of the editor page: nothing is defined in it yet.
